// Stand-in for XNA's Video and VideoPlayer (video playback): MonoGame's
// DesktopGL has no video decoder and its Video and VideoPlayer throw
// NotImplementedException. These same-named types are compiled into the game,
// so they win over MonoGame's (warning CS0436, silenced in the project file).
// - VideoReader reads a Video from an .xnb whose reader table names it
//   "Microsoft.Xna.Framework.Media.VideoReader, AardBloxX" (version 0). The
//   asset body is: Int32 width, Int32 height, Single duration in seconds.
// - VideoPlayer decodes nothing: Play and Stop only track State, and GetTexture
//   returns one blank (black) frame of the video's size.

using System;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        private readonly GraphicsDevice m_graphics_device;
        private readonly int m_width;
        private readonly int m_height;

        internal Video(GraphicsDevice graphics_device, int width, int height)
        {
            m_graphics_device = graphics_device;
            m_width = width;
            m_height = height;
        }

        // Makes this video's blank frame.
        internal Texture2D CreateBlankFrame()
        {
            Texture2D frame = new Texture2D(m_graphics_device, m_width, m_height);
            Color[] pixels = new Color[m_width * m_height];
            Array.Fill(pixels, Color.Black);
            frame.SetData(pixels);
            return frame;
        }
    }

    public sealed class VideoPlayer
    {
        private MediaState m_state;
        private Video m_video;
        private Video m_frame_video;
        private Texture2D m_frame;

        public VideoPlayer()
        {
            m_state = MediaState.Stopped;
        }

        public MediaState State
        {
            get
            {
                return m_state;
            }
        }

        public void Play(Video video)
        {
            if (null == video)
            {
                throw new ArgumentNullException("video");
            }
            m_video = video;
            m_state = MediaState.Playing;
        }

        public void Stop()
        {
            m_state = MediaState.Stopped;
        }

        // The blank frame of the last video played, made once per video.
        public Texture2D GetTexture()
        {
            if (null == m_video)
            {
                throw new InvalidOperationException("No video has been played.");
            }
            if (m_frame_video != m_video)
            {
                if (null != m_frame)
                {
                    m_frame.Dispose();
                }
                m_frame = m_video.CreateBlankFrame();
                m_frame_video = m_video;
            }
            return m_frame;
        }
    }

    public sealed class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            // The duration is read past: a blank frame has no length.
            float duration = input.ReadSingle();
            if ((width <= 0) || (height <= 0) || !float.IsFinite(duration) || (duration < 0.0f))
            {
                // Not a ContentLoadException: MonoGame would hide its message.
                throw new InvalidDataException("Bad video header in " + input.AssetName + ": " +
                                               width + "x" + height + ", " + duration + " s");
            }

            IGraphicsDeviceService graphics_service = input.ContentManager.ServiceProvider.GetService(
                typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            if ((null == graphics_service) || (null == graphics_service.GraphicsDevice))
            {
                throw new InvalidOperationException("No graphics device to load video " + input.AssetName + ".");
            }
            return new Video(graphics_service.GraphicsDevice, width, height);
        }
    }
}
