/*
 * Keeps a camera as a look-at matrix plus extra rotation angles in degrees, and caches view and
 * view-projection matrices built from them. LookAt builds the basis from a position and target
 * point. Each Update moves the position by velocity, advances the angles by rotation velocity,
 * rebuilds a 60-degree perspective projection, then recombines rotation, basis and projection. The
 * View and Projection setters refresh the cached product, and Dispose only stops later updates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EvmeRo
{
    public class Camera
    {

        /// <summary>
        /// Look-at matrix; inverting it and reading the translation recovers the camera position,
        /// which is not stored anywhere else.
        /// </summary>
        Matrix m_basis;
        Matrix m_view;
        Matrix m_projection;
        Matrix m_vp;
        Vector3 m_right;
        Vector3 m_at;
        Vector3 m_up;
        Vector3 m_look;
        /// <summary>
        /// Rotation angles in degrees about X, Y and Z, applied ahead of the look-at basis.
        /// </summary>
        Vector3 m_axes;
        Vector3 m_velocity;
        Vector3 m_rot_velocity;
        bool m_disposed;

        public Vector3 Axes
        {
            get { return m_axes; }
            set { m_axes = value; }
        }

        public Matrix Basis
        {
            get { return m_basis; }
            set { m_basis = value; }
        }

        public Vector3 At
        {
            get { return m_at; }
            set { m_at = value; }
        }

        /// <summary>
        /// LookAt runs here while m_projection still has its default value, so the final Update
        /// call is what first gives the projection and m_vp usable values.
        /// </summary>
        public Camera(Vector3 pos, Vector3 point)
        {
            m_velocity = new Vector3(0, 0, 0);
            LookAt(pos, point);
            m_axes = new Vector3(0, 0, 0);
            m_disposed = false;
            Update(new GameTime());
        }

        public void LookAt(Vector3 pos, Vector3 point)
        {
            m_look = point;
            m_right = new Vector3(1, 0, 0);
            // pos and point must differ, since their difference is normalized into the forward
            // direction.
            m_at = Vector3.Normalize(m_look - pos);
            m_up = Vector3.Cross(m_right, m_at);
            m_basis = Matrix.CreateLookAt(pos, m_look, m_up);

            // Degrees become radians via pi/180, so 90 becomes about 1.571; with XNA's row vectors
            // the X rotation applies first, then Y, then Z.
            Matrix axismatrix = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), m_axes.X * ((float)Math.PI / 180.0f)) *
                                Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), m_axes.Y * ((float)Math.PI / 180.0f)) *
                                Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), m_axes.Z * ((float)Math.PI / 180.0f));

            m_view = axismatrix * m_basis;

            m_vp = m_view * m_projection;
        }

        public Vector3 Velocity
        {
            get
            {
                return m_velocity;
            }
            set
            {
                m_velocity = value;
            }
        }

        public Vector3 RotVelocity
        {
            get
            {
                return m_rot_velocity;
            }
            set
            {
                m_rot_velocity = value;
            }
        }

        public Matrix View
        {
            get
            {
                return m_view;
            }
            set
            {
                m_view = value;
                // Keeps ViewProjection in step, but the next Update rebuilds m_view from m_axes
                // and m_basis and overwrites this value.
                m_vp = m_view * m_projection;
            }
        }

        public Matrix Projection
        {
            get
            {
                return m_projection;
            }
            set 
            {
                m_projection = value;
                m_vp = m_view * m_projection;
            }
        }

        public Matrix ViewProjection
        {
            get
            {
                return m_vp;
            }
        }

        public void SetVelocity(Vector3 vel)
        {
            m_velocity = vel;
        }

        public Vector3 GetVelocity()
        {
            return m_velocity; 
        }

        public void SetRotVelocity(Vector3 vel)
        {
            m_rot_velocity = vel;
        }

        public Vector3 GetRotVelocity()
        {
            return m_rot_velocity;
        }

        /// <summary>
        /// Same steps as Update(GameTime), except that the aspect ratio comes from the render
        /// target, so 1280 by 720 gives about 1.778.
        /// </summary>
        public void Update(GameTime time, RenderTarget2D rt)
        {
            if (m_disposed)
            {
                return;
            }
            if (m_velocity.Length() != 0)
            {
                Vector3 pos = Matrix.Invert(m_basis).Translation;
                // Milliseconds is only the 0 to 999 millisecond part of the elapsed TimeSpan, so a
                // 16 ms frame scales velocity by 0.016.
                pos += m_velocity * (time.ElapsedGameTime.Milliseconds / 1000.0f);
                // The target stays at m_look, so moving the camera also turns it to keep facing
                // that point.
                LookAt(pos, m_look);
            }
            if (m_rot_velocity.Length() != 0)
            {
                m_axes += m_rot_velocity * (time.ElapsedGameTime.Milliseconds / 1000.0f);
            }
            // Vertical field of view of pi/3 (60 degrees), with near plane 1 and far plane 1000.
            m_projection = Matrix.CreatePerspectiveFieldOfView((float)Math.PI / 3, (float)rt.Width / (float)rt.Height, 1f, 1000f);
            Matrix axismatrix = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), m_axes.X * ((float)Math.PI / 180.0f)) *
                                Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), m_axes.Y * ((float)Math.PI / 180.0f)) *
                                Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), m_axes.Z * ((float)Math.PI / 180.0f));
            m_view = axismatrix * m_basis;
            m_vp = m_view * m_projection;
        }

        public void Update(GameTime time)
        {
            if (m_disposed)
            {
                return;
            }
            if (m_velocity.Length() != 0)
            {
                Vector3 pos = Matrix.Invert(m_basis).Translation;
                pos += m_velocity * (time.ElapsedGameTime.Milliseconds / 1000.0f);
                LookAt(pos, m_look);
            }
            if (m_rot_velocity.Length() != 0)
            {
                m_axes += m_rot_velocity * (time.ElapsedGameTime.Milliseconds / 1000.0f);
            }
            // Fixed 16:9 aspect ratio, about 1.778, used when no render target is given.
            m_projection = Matrix.CreatePerspectiveFieldOfView((float)Math.PI / 3, (16f / 9f), 1f, 1000f);
            Matrix axismatrix = Matrix.CreateFromAxisAngle(new Vector3(1, 0, 0), m_axes.X * ((float)Math.PI / 180.0f)) *
                                Matrix.CreateFromAxisAngle(new Vector3(0, 1, 0), m_axes.Y * ((float)Math.PI / 180.0f)) *
                                Matrix.CreateFromAxisAngle(new Vector3(0, 0, 1), m_axes.Z * ((float)Math.PI / 180.0f));
            m_view = axismatrix * m_basis;
            m_vp = m_view * m_projection;
        }

        /// <summary>
        /// Only sets the flag that makes both Update overloads return early; the other members keep
        /// working.
        /// </summary>
        public void Dispose()
        {
            m_disposed = true;
        }
    }
}
