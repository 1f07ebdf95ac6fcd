using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DriveWorksEZ.Utilities
{
    /// <summary>
    /// Picks numbers and names not yet taken.
    /// </summary>
    public static class ListManager
    {
        /// <summary>
        /// The smallest number from 1 up that is not in the list; for 1, 2 and 4 it is 3.
        /// </summary>
        public static int GetNextNumber(IEnumerable<int> numbers)
        {
            var taken = new HashSet<int>(numbers);
            int next = 1;
            while (taken.Contains(next))
            {
                next++;
            }
            return next;
        }

        /// <summary>
        /// The name itself when it is not in the list, else the name with the first free " (n)" from 2 on.
        /// </summary>
        public static string GetNextString(string name, IEnumerable<string> names)
        {
            var taken = new HashSet<string>(names);
            string next = name;
            for (int i = 2; taken.Contains(next); i++)
            {
                next = $"{name} ({i})";
            }
            return next;
        }

        /// <summary>
        /// A project name that no project file in the folder has yet.
        /// </summary>
        public static string GetNewProjectName(string directory, string fileName)
        {
            var names = Directory.Exists(directory)
                ? Directory.GetFiles(directory, "*.Q2DProj").Select(Path.GetFileNameWithoutExtension)
                : Enumerable.Empty<string>();
            return GetNextString(fileName, names);
        }
    }
}
