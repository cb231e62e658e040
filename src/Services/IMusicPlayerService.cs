using System;
using System.Collections.Generic;

namespace PelveTor.Services
{
    /// <summary>
    /// 音乐播放器服务接口
    /// </summary>
    public interface IMusicPlayerService
    {
        /// <summary>
        /// 是否正在播放
        /// </summary>
        bool IsPlaying { get; }
        
        /// <summary>
        /// 音量 (0.0-1.0)
        /// </summary>
        float Volume { get; set; }
        
        /// <summary>
        /// 当前播放的音乐文件
        /// </summary>
        string? CurrentTrack { get; }
        
        /// <summary>
        /// 当前播放列表索引
        /// </summary>
        int CurrentTrackIndex { get; }
        
        /// <summary>
        /// 播放列表
        /// </summary>
        List<string> Playlist { get; }
        
        /// <summary>
        /// 播放状态改变
        /// </summary>
        event EventHandler<EventArgs>? PlaybackStateChanged;
        
        /// <summary>
        /// 当前曲目改变
        /// </summary>
        event EventHandler<EventArgs>? TrackChanged;
        
        /// <summary>
        /// 音量改变
        /// </summary>
        event EventHandler<EventArgs>? VolumeChanged;
        
        /// <summary>
        /// 初始化音乐播放器
        /// </summary>
        void Initialize(string musicDirectory);
        
        /// <summary>
        /// 播放音乐
        /// </summary>
        void Play();
        
        /// <summary>
        /// 暂停播放
        /// </summary>
        void Pause();
        
        /// <summary>
        /// 停止播放
        /// </summary>
        void Stop();
        
        /// <summary>
        /// 下一曲
        /// </summary>
        void Next();
        
        /// <summary>
        /// 上一曲
        /// </summary>
        void Previous();
        
        /// <summary>
        /// 随机播放
        /// </summary>
        void ShufflePlaylist();
        
        /// <summary>
        /// 播放指定曲目
        /// </summary>
        void PlayTrack(int index);
        
        /// <summary>
        /// 添加曲目
        /// </summary>
        void AddTrack(string filePath);
        
        /// <summary>
        /// 移除曲目
        /// </summary>
        void RemoveTrack(int index);
        
        /// <summary>
        /// 清空播放列表
        /// </summary>
        void ClearPlaylist();
        
        /// <summary>
        /// 获取音乐目录下的所有音频文件
        /// </summary>
        List<string> GetMusicFiles(string directory);
        
        /// <summary>
        /// 添加音乐目录到播放列表
        /// </summary>
        void AddMusicDirectory(string directory);
    }
}
