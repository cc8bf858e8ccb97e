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
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        internal readonly Texture2D m_frame;

        internal Video(GraphicsDevice graphics_device, int width, int height)
        {
            m_frame = new Texture2D(graphics_device, width, height);
            Color[] pixels = new Color[width * height];
            Array.Fill(pixels, Color.Black);
            m_frame.SetData(pixels);
        }
    }

    public sealed class VideoPlayer
    {
        private MediaState m_state;
        private Video m_video;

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
            m_video = video;
            m_state = MediaState.Playing;
        }

        public void Stop()
        {
            m_state = MediaState.Stopped;
        }

        // The blank frame of the last video played.
        public Texture2D GetTexture()
        {
            return m_video.m_frame;
        }
    }

    public sealed class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            input.ReadSingle(); // the duration: a blank frame has no length
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new Video(graphics.GraphicsDevice, width, height);
        }
    }
}
