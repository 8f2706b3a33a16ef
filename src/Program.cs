using System;

namespace BoxEdit3D
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            using (BoxEdit3D game = new BoxEdit3D())
            {
                game.Run();
            }
        }
    }
#endif
}
