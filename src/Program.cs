#region Using

using System;
using System.Reflection;
using System.Diagnostics;

#endregion // Using

namespace Billiards
{
    #region Program class

    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        #region Properties

        /// <summary>
        /// Collects trace information for write/log debugging methods.
        /// </summary>
        private static string MethodTrace
        {
            // Builds a prefix of UTC time, declaring type name and method signature of whoever
            // read this property.
            get
            {
                // StackTrace parameter is 2, since the most recent frame is that of this property, thus requires skipping 2 frames to get to the calling method.
                var frame = new StackTrace(2).GetFrame(0);
                var method = frame.GetMethod();
                // DeclaringType can be null for global methods, which would throw here.
                var trace = String.Format("[{0}]{1}({2}) ", DateTime.UtcNow, method.DeclaringType.Name, method.ToString());
                return trace;
            }
        }

        #endregion // Properties

        #region Methods

        public static void WriteLine()
        { }

        public static void WriteLine(object value)
        { }

        /// <summary>
        /// Formatting still runs, so a bad format string or too few args throws even though nothing
        /// is written.
        /// </summary>
        public static void WriteLine(string format, params object[] args)
        {
            string info = String.Format(format, args);
        }

        public static void WriteLine(string message)
        { }

        #endregion // Methods

        #region Main

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Any exception escaping the game loop is caught so the player sees a crash screen
            // instead of the process ending.
            try
            {
                // Run the game
                BilliardGame.Instance.Run();
            }
            catch (Exception e)
            {
                // The game has crashed, so run the crash debug game with the exception
                using (CrashDebugGame crashGame = new CrashDebugGame(e))
                {
                    // The crash game is disposed after it closes; an exception thrown inside it is
                    // not caught and ends the process.
                    crashGame.Run();
                }
            }
        }

        #endregion // Main
    }

    #endregion // Program class
}
