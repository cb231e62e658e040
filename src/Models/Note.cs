/*
 * Sticky-note data. A new note gets a 240 by 180 box at X 0, Y 0 in the default colour, and lists
 * of notes can be drawn on the wallpaper window.
 */
namespace PelveTor.Models
{
    public class Note
    {
        public string Id { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public string Color { get; set; } = "#FFF59D";
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; } = 240;
        public double Height { get; set; } = 180;
    }
}
