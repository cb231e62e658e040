/*
 * Declares note storage: async loading, creating from title, content and color, updating and
 * deleting. A synchronous Notes list and a NotesChanged event carry the notes.
 */
using PelveTor.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PelveTor.Services
{
    public interface INoteService
    {
        event EventHandler<List<Note>>? NotesChanged;
        Task LoadNotesAsync();
        Task<Note> CreateNoteAsync(string title, string content, string color);
        Task<bool> UpdateNoteAsync(Note note);
        Task<bool> DeleteNoteAsync(string noteId);
        /// <summary>
        /// Takes position and size as four doubles keyed by note id, so layout can change without
        /// passing a whole Note.
        /// </summary>
        Task<bool> UpdateNotePositionAsync(string noteId, double x, double y, double width, double height);
        List<Note> Notes { get; }
    }
}
