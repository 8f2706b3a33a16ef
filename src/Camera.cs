/*
 * Keeps a free-flying camera as a position plus yaw, pitch and roll angles, which are applied on
 * each use to a fixed base direction (-Z) and up axis (+Y). The move methods and handleMouseInput
 * only change that state and set a dirty flag. The view, projection and combined matrices are
 * rebuilt lazily on the next getter call. Callers must invoke updateMatrices when the viewport
 * size changes, because the aspect ratio is only read during a rebuild.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BoxEdit3D
{
    class Camera
    {
        /**
         * The velocity of the camera
         */
        private const float m_velocity = 0.1f;

        /**
         * The factor used to compute the new rotation
         */
        private const float m_rotationFactor = 0.0021816615f;

        /**
         * Rotation about z used to lean the camera
         */
        private float m_roll = 0.0f;

        /**
         * Rotation about y used to turn the camera left and right
         */
        private float m_yaw = 0.0f;

        /**
         * Rotation about x used to to turn the camera up and down
         */
        private float m_pitch = 0.0f;

        /**
         * World position of the camera
         */
        private Vector3 m_position;

        /**
         * List of directions
         */
        private Vector3 m_direction, m_up;

        /**
         * Parent graphics device manager
         */
        GraphicsDeviceManager m_graphics;

        /**
         * View matrix
         */
        private Matrix m_viewMatrix;

        /**
         * Projection matrix
         */
        private Matrix m_projMatrix;

        /**
         * View-projection matrix
         */
        private Matrix m_viewProjMatrix;

        /**
         * The old mouse position
         */
        private int m_oldMousePositionX, m_oldMousePositionY;

        /**
         * true when the matrix should be recalculated, else false
         */
        private bool m_updateMatrix;

        /// <summary>
        /// The manager is kept only to read the viewport size when the matrices are rebuilt.
        /// </summary>
        public Camera(GraphicsDeviceManager graphics)
        {
            m_graphics = graphics;
            reset();    
        }

        /**
         * Resets the camera to its initial state
         */
        public void reset()
        {
            // Starts 1.5 units above the y = 0 plane and 10 units along +Z, looking along -Z with
            // +Y up. These base axes are not changed outside reset; all turning goes through the
            // three angles.
            m_position = new Vector3(0, 1.5f, 10.0f);
            m_direction = new Vector3(0, 0, -1);
            m_up = new Vector3(0, 1, 0);
            m_yaw = 0;
            m_pitch = 0;
            m_roll = 0;
            // -1 in both coordinates means no cursor position is recorded yet, so the next
            // handleMouseInput call only stores the cursor instead of turning by a jump from an
            // unknown point.
            m_oldMousePositionX = -1;
            m_oldMousePositionY = -1;
            m_updateMatrix = true;
        }

        /**
         * Moves the camera forward
         */
        public void moveForward()
        {
            // The base direction is rotated by the current angles, so forward movement follows
            // pitch too: looking straight down moves the camera straight down rather than along
            // the floor.
            Matrix rotMat = Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll);
            Vector3 viewDir = Vector3.Transform(m_direction, rotMat);

            // Each call moves m_velocity = 0.1 units, so the speed depends on how often the caller
            // invokes it.
            m_position += viewDir * m_velocity;
            m_updateMatrix = true;
        }

        /**
         * Moves the camera backward
         */
        public void moveBackward()
        {
            Matrix rotMat = Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll);
            Vector3 viewDir = Vector3.Transform(m_direction, rotMat);

            m_position += -viewDir * m_velocity;
            m_updateMatrix = true;
        }

        /**
         * Strafes the camera to the left
         */
        public void strafeLeft()
        {
            Matrix rotMat = Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll);
            Vector3 viewDir = Vector3.Transform(m_direction, rotMat);
            Vector3 rotUp = Vector3.Transform(m_up, rotMat);
            // The cross product of the rotated up with the view direction points left: with no
            // rotation, Cross((0,1,0),(0,0,-1)) = (-1,0,0).
            Vector3 rotRight = Vector3.Cross(rotUp, viewDir);
            
            m_position += rotRight * m_velocity;
            m_updateMatrix = true;
        }

        /**
         * Strafes the camera to the right
         */
        public void strafeRight()
        {
            Matrix rotMat = Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll);
            Vector3 viewDir = Vector3.Transform(m_direction, rotMat);
            Vector3 rotUp = Vector3.Transform(m_up, rotMat);
            // Negating the same cross product gives the right vector, which is (1,0,0) with no
            // rotation.
            Vector3 rotRight = -Vector3.Cross(rotUp, viewDir);
            
            m_position += rotRight * m_velocity;
            m_updateMatrix = true;
        }

        /**
         * Moves the camera up
         */
        public void moveUp()
        {
            Matrix rotMat = Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll);
            // Moves along the camera's rotated up axis, not world Y, so under pitch this also
            // shifts the camera horizontally.
            Vector3 viewUp = Vector3.Transform(m_up, rotMat);

            m_position += viewUp * m_velocity;
            m_updateMatrix = true;
        }

        /**
         * Moves the camera down
         */
        public void moveDown()
        {
            Matrix rotMat = Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll);
            Vector3 viewUp = Vector3.Transform(m_up, rotMat);

            m_position += -viewUp * m_velocity;
            m_updateMatrix = true;
        }

        /**
         * Handles the mouse input
         */
        public void handleMouseInput()
        {
            MouseState mouseState = Microsoft.Xna.Framework.Input.Mouse.GetState();

            if (m_oldMousePositionX == -1 && m_oldMousePositionY == -1)
            {
                m_oldMousePositionX = mouseState.X;
                m_oldMousePositionY = mouseState.Y;
            }
            else if (mouseState.RightButton == ButtonState.Pressed)
            {
                // Deltas are old minus new, so moving the cursor left or up gives positive values.
                // For example, 100 pixels left and 20 up adds 100 * 0.0021816615 ≈ 0.218 to yaw
                // and about 0.044 to pitch.
                int distanceX = m_oldMousePositionX - mouseState.X;
                int distanceY = m_oldMousePositionY - mouseState.Y;

                m_yaw += distanceX * m_rotationFactor;
                m_pitch += distanceY * m_rotationFactor;

                // The clamp to ±π/2 lets the view point at most straight up or down, so it never
                // tips over backwards.
                if (m_pitch > Math.PI / 2.0f)
                    m_pitch = (float)Math.PI / 2.0f;

                if (m_pitch < -Math.PI / 2.0f)
                    m_pitch = -(float)Math.PI / 2.0f;

                m_updateMatrix = true;
                m_oldMousePositionX = mouseState.X;
                m_oldMousePositionY = mouseState.Y;
            }
            else
            {
                // The cursor is tracked even while the right button is up, so pressing it later
                // does not turn the camera by all the movement made in between.
                m_oldMousePositionX = mouseState.X;
                m_oldMousePositionY = mouseState.Y;
            }
        }

        /**
         * Update the camera's matrices
         */
        private void updateMatrix()
        {
            if (m_updateMatrix)
            {
                // For example, an 800 x 600 viewport gives 1.333. The ratio is read only here, so
                // a resize takes effect only after updateMatrices or a camera change.
                float ratio = (float)m_graphics.GraphicsDevice.Viewport.Width / m_graphics.GraphicsDevice.Viewport.Height;

                Matrix rotMat = Matrix.CreateFromYawPitchRoll(m_yaw, m_pitch, m_roll);

                Vector3 viewDir = Vector3.Transform(m_direction, rotMat);
                Vector3 viewUp = Vector3.Transform(m_up, rotMat);

                m_projMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), ratio, 0.01f, 1000.0f);
                // Looks at a point one unit along the rotated direction and uses the rotated up,
                // so roll tilts the image.
                m_viewMatrix = Matrix.CreateLookAt(m_position, m_position + viewDir, viewUp);
                m_viewProjMatrix = m_viewMatrix * m_projMatrix;

                m_updateMatrix = false;
            }
        }

        /**
         * Returns the view-projection matrix
         */
        public Matrix getViewProjectionMatrix()
        {
            // Each getter rebuilds first if needed, so the three returned matrices always match
            // the same camera state.
            updateMatrix();
            return m_viewProjMatrix;
        }

        /**
         * Returns the view matrix
         */
        public Matrix getViewMatrix()
        {
            updateMatrix();
            return m_viewMatrix;
        }

        /**
         * Returns the projection matrix
         */
        public Matrix getProjectionMatrix()
        {
            updateMatrix();
            return m_projMatrix;
        }

        /**
         * Update the camera's matrices
         */
        public void updateMatrices()
        {
            // Only marks the matrices stale; the rebuild happens on the next getter call.
            m_updateMatrix = true;
        }
    }
}
