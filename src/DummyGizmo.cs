/*
 * Stands in as the gizmo when no box is selected: it draws nothing, reports zero gizmo parts and
 * returns null for any part index, and both its drag methods and mouse handling do nothing.
 * applyDrag therefore always yields null rather than a command.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace BoxEdit3D
{
    /// <summary>
    /// Dummy gizmo with no model for the case that there is no box selected
    /// </summary>
    class DummyGizmo : Gizmo
    {
        #region Public methods

        public DummyGizmo(GraphicsDeviceManager graphics) : base(graphics) {}
        public override void render(Matrix viewProj) {}

        /// <summary>
        /// discardDrag is empty here, so losing focus only runs the base class behaviour.
        /// </summary>
        public override void lostFocus()
        {
            discardDrag();
            base.lostFocus();
        }

        public override int getNumberOfGizmoParts()
        {
            return 0;
        }

        public override Model getGizmoPart(int index)
        {
            return null;
        }

        public override void startDrag(int gizmoPart) {}
        public override Command applyDrag()
        {
            return null;
        }

        public override void discardDrag() {}

        public override void handleMouseInput(Matrix viewProjectionMatrix) {}

        #endregion
    }
}
