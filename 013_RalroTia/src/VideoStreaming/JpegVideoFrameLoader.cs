/*
 * Caches a folder of JPEG frame files in memory and hands them back as ordered frame sequences for
 * a requested resolution. Load must run once, to completion, before GetFrames returns anything.
 * Load reads the files into _frameData keyed by file name, and GetFrames selects entries by
 * file-name prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

using Microsoft.Extensions.Logging;
using Obrotec.Logging;
using RalroTia.Models;

namespace RalroTia.VideoStreaming
{
    public class JpegVideoFrameLoader : IJpegVideoFrameLoader
    {
        /// <summary>
        /// Files over 102400 bytes are skipped, and at most 1024 files are read.
        /// </summary>
        public const int MAX_FRAME_FILE_SIZE = 102400;
        public const int MAX_FRAMES_TO_LOAD = 1024;

        readonly ILogger<JpegVideoFrameLoader> _logger;
        readonly Dictionary<string, ArraySegment<Byte>> _frameData = new();

        /// <summary>
        /// load is set when loading starts and loaded only when it has finished, so GetFrames
        /// returns nothing while a load is running or after one threw.
        /// </summary>
        bool load = false;
        bool loaded = false;

        public JpegVideoFrameLoader(ILogger<JpegVideoFrameLoader> logger = default)
        {
            _logger = logger ?? LogFactory.CreateLogger<JpegVideoFrameLoader>();
        }

        public ArraySegment<byte>[] GetFrames(JpegFileSourceType fileSourceType, uint width, uint height)
        {
            if (!loaded || _frameData.Count == 0)
            {
                _logger.LogWarning("No JPEG video frames were found. Frame loading not complete?");
                return Array.Empty<ArraySegment<byte>>();
            }

            // With NONE, a 1280x720 request matches keys starting main_1280x720_; any other source
            // type inserts its lowercased name, giving main_<source>_1280x720_.
            string defaultPattern = $"main_{width}x{height}_";
            string filePattern = defaultPattern;

            if (fileSourceType != JpegFileSourceType.NONE)
            {
                var fileSource = fileSourceType.ToString().ToLowerInvariant();
                filePattern = $"main_{fileSource}_{width}x{height}_";
            }

            var frames = _frameData.Where(f => f.Key.StartsWith(filePattern, StringComparison.Ordinal)).ToList();

            if (frames.Count == 0)
            {
                _logger.LogWarning("No JPEG video frames with pattern '{FilePattern}' were found.", filePattern + "*.jpg");
                // Falls back to the plain size pattern; if that also matches nothing, an empty
                // array is returned.
                frames = _frameData.Where(f => f.Key.StartsWith(defaultPattern, StringComparison.Ordinal)).ToList();
            }

            // Frames come back in ordinal key order, so main_1280x720_10.jpg sorts before
            // main_1280x720_9.jpg unless the numbers are zero-padded.
            return frames.OrderBy(f => f.Key).Select(f => f.Value).ToArray();
        }

        public async Task Load(string framePath, string filePattern = "main_*.jpg")
        {
            _logger.LogDebug("Loading JPEG video frames using pattern '{FilePattern}'.", filePattern);

            var frameFilePaths = Directory.GetFiles(framePath, filePattern);

            var frameFiles = frameFilePaths
                .Select(f => new FileInfo(f))
                .Where(f => f.Length <= MAX_FRAME_FILE_SIZE)
                .Take(MAX_FRAMES_TO_LOAD);

            if (!load)
            {
                load = true;
                _frameData.Clear();
                foreach (var frameFile in frameFiles)
                {
                    var data = await File.ReadAllBytesAsync(frameFile.FullName);
                    _frameData.Add(frameFile.Name, data);
                }
                loaded = true;
            }
            else
            {
                throw new InvalidOperationException("Load should only be called once.");
            }

            int totalLoadedSize = _frameData.Sum(f => f.Value.Count);
            _logger.LogInformation("Loaded {FileCount} JPEG video frames with a total size of {FileSize} KB.", _frameData.Count, Math.Round(totalLoadedSize / 1024.0));

            // Counts files dropped for size or beyond the limit: 1030 matching files with 2
            // oversized leaves 1024 loaded and 6 discarded.
            var discardedLoadCount = frameFilePaths.Length - _frameData.Count;
            if (discardedLoadCount > 0)
            {
                _logger.LogWarning("{DiscardedCount} of {TotalCount} JPEG video frames were discarded during load.", discardedLoadCount, frameFilePaths.Length);
            }
        }
    }
}
