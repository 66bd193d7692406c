/*
 * Runs the fixer over all drives, then writes its log to output.log next to the executable and
 * overwrites any earlier log.
 */
using System.IO;
using System.Reflection;

namespace FixVat
{
    internal class Program
    {
        static void Main(string[] args)
        {
            Fixer f = new Fixer();
            f.RunForAllFolders();
            string output = f.GetOutput();
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "output.log"),output);
        }
    }
}
