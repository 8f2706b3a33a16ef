using Microsoft.Xna.Framework;
using Xunit;

namespace BoxEdit3D.Tests
{
    public class CommandTests
    {
        [Fact]
        public void TranslateCommandThroughHistoryMovesTheBoxAndUndoRedoFollow()
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(new Game());
            Scene scene = new Scene();
            CommandHistory history = new CommandHistory();
            Box box = new Box(graphics);
            history.executeAndAddCommand(new CreateCommand(box, scene));

            history.executeAndAddCommand(new TranslateCommand(scene.getSelectedBox(), new Vector3(1, 2, 3)));
            Assert.Equal(new Vector3(1, 2, 3), scene.getBox(0).getTranslation());

            history.undoCommand();
            Assert.Equal(Vector3.Zero, scene.getBox(0).getTranslation());
            history.redoCommand();
            Assert.Equal(new Vector3(1, 2, 3), scene.getBox(0).getTranslation());
        }
    }
}
