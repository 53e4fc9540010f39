using System.IO;
using UnityEngine;

// Helpers over engine and platform parts the public API does not offer directly.
namespace Internals
{
    public static class UnityEngineUtility
    {
        /// <summary>The live object with the instance id (null when destroyed or unknown), as jobs keep objects by id.</summary>
        public static Object FindObjectByInstanceId(int instanceId) => Resources.InstanceIDToObject(instanceId);
    }

    public static class FileSystemHelpers
    {
        /// <summary>The files of the folder; false when it does not exist.</summary>
        public static bool TryGetFiles(string path, out string[] files)
        {
            files = Directory.Exists(path) ? Directory.GetFiles(path) : null;
            return files != null;
        }

        /// <summary>The subfolders of the folder; false when it does not exist.</summary>
        public static bool TryGetDirectories(string path, out string[] directories)
        {
            directories = Directory.Exists(path) ? Directory.GetDirectories(path) : null;
            return directories != null;
        }
    }
}
