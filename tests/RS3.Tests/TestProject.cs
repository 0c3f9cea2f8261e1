using System;
using System.IO;

namespace RS3.Tests
{
    /// <summary>
    /// Projects made through the start's commands for the tests.
    /// </summary>
    public static class TestProject
    {
        /// <summary>
        /// A project made by the start's "new" command in a folder of its own under the temporary
        /// folder, with the stages after the first added ("Stage 2", …), printing to the output.
        /// </summary>
        public static CommandRunner New(int stages = 1, TextWriter output = null)
        {
            string folder = Path.Combine(Path.GetTempPath(), "rs3-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var runner = new CommandRunner(Path.Combine(folder, "model.rs3v3"), output ?? TextWriter.Null);
            runner.Run("new");
            for (int i = 2; i <= stages; i++)
                runner.Project.addStage(new RS3Stage("Stage " + i));
            return runner;
        }
    }
}
