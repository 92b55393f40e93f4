/*
 * Carries one file-system notification to FileChanged subscribers: the kind of change, the
 * affected full path and, for renames, the previous path. The two-argument constructor leaves
 * OrigonalName null.
 */
using System;

namespace Calrevel.IO
{
    public class FileChangedArgs
    {
        public FileSystemChangeType Type;
        public string FileName;
        public string OrigonalName;

        public FileChangedArgs()
        {
        }

        public FileChangedArgs(FileSystemChangeType type, string fileName, string origonalName)
        {
            Type = type;
            FileName = fileName;
            OrigonalName = origonalName;
        }

        public FileChangedArgs(FileSystemChangeType type, string fileName)
        {
            Type = type;
            FileName = fileName;
        }
    }
}
