/*
 * Loads a text asset that lists resource paths, one per line, and builds a folder tree from it.
 * Code can then list a folder's files or check that a path exists without touching the assets.
 * Awake registers the singleton, and Initialize must then be called to fill the tree. Until then,
 * the folder-listing calls return null and the existence checks find nothing. Each DirEntry holds
 * its subfolders by name, plus its file names and full paths, both without extension.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResourcesManifest : MonoBehaviour
{
    protected class Manifest
    {
        private DirEntry root;

        public Manifest() {
            root = new DirEntry();
        }

        /// <summary>
        /// Creates any missing folders along the way, e.g. Textures/Dravotix_Body/red.png adds the
        /// folders Textures and Dravotix_Body, the name red and the path
        /// Textures/Dravotix_Body/red.
        /// </summary>
        public void AddFile(string path) {
            string[] target = path.Split('/');

            DirEntry curDir = root;

            for (int i = 0; i < target.Length - 1; i++) {
                if (!curDir.folders.ContainsKey(target[i])) {
                    curDir.folders.Add(target[i], new DirEntry());
                }
                curDir = curDir.folders[target[i]];
            }

            // Both splits keep only the text before the first dot, and a name added twice is
            // stored twice.
            var newfile = target[target.Length - 1].Split('.');
            var fulls = path.Split('.');
            curDir.files.Add(newfile[0]);
            curDir.fullPaths.Add(fulls[0]); //removed file extension
        }

        /// <summary>
        /// Every segment must be a folder; a missing one logs a warning and yields an empty list.
        /// With subfolders, each child is listed by recursing on the extended path string, which
        /// walks again from the root.
        /// </summary>
        public List<string> GetFolderContents(string path, bool includeSubFolders, bool fullPath) {

            string[] target = path.Split('/'); //split path to break it up into directories

            DirEntry curDir = root;

            for (int i = 0; i < target.Length; i++) {
                if (!curDir.folders.ContainsKey(target[i])) {
                    Debug.LogWarning("Warning - Given path: " + path + " but directory " + target[i] + " does not exist!");
                    return new List<string>(0);
                }
                curDir = curDir.folders[target[i]];
            }

            if (includeSubFolders) {
                List<string> retList = new List<string>();
                retList.AddRange(fullPath ? curDir.fullPaths : curDir.files);
                foreach (KeyValuePair<string, DirEntry> pair in curDir.folders) {
                    retList.AddRange(GetFolderContents(path + "/" + pair.Key, true, fullPath)); //potential for thrashing memory creating lists of strings
                }

                return retList;
            }
            else {
                // Returns the DirEntry's own list, so any changes the caller makes also change the
                // manifest.
                return fullPath ? curDir.fullPaths : curDir.files;
            }
        }

        /// <summary>
        /// True only when every segment names a folder, so a path that ends in a file name gives
        /// false.
        /// </summary>
        public bool FilePathExists(string path)
        {
            bool pathFound = true;
            string[] target = path.Split('/'); //split path to break it up into directories

            DirEntry curDir = root;

            for (int i = 0; i < target.Length; i++) {
                if (!curDir.folders.ContainsKey(target[i])) {
                    pathFound = false;
                    break;
                }
                curDir = curDir.folders[target[i]];
            }
            return pathFound;
        }

        public bool FileExists(string path)
        {
            // Needs at least one '/': for a root-level name folderPath stays empty and Remove
            // throws. The name is compared without extension, e.g. "Textures/Dravotix_Body/red".
            string[] target = path.Split('/');
            string folderPath = string.Empty;
            bool fileFound = false;

            for (int i = 0; i < target.Length - 1; i++) {
                folderPath += target[i] + '/';
            }
            folderPath = folderPath.Remove(folderPath.Length - 1, 1); //remove trailing '/'
            if (FilePathExists(folderPath)) {
                // Matches only names stored directly in that folder, not names in its subfolders.
                if (GetFolderContents(folderPath, false, false).Contains(target[target.Length - 1])) {
                    fileFound = true;
                }
            }

            return fileFound;
        }

        public IEnumerable<string> getAllRootFolders()
        {
            return root.folders.Keys;
        }
    }

    protected class DirEntry
    {
        public Dictionary<string, DirEntry> folders;
        public List<string> files;
        public List<string> fullPaths;

        public DirEntry() {
            folders = new Dictionary<string, DirEntry>();
            files = new List<string>();
            fullPaths = new List<string>();
        }
    }

    private Manifest manifest = new Manifest();
    private bool dataFound = false;
    private static ResourcesManifest _instance = null;
    public static ResourcesManifest Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        // Each Awake overwrites the instance, so the last object awakened is the one returned.
        _instance = this;
    }


    public void Initialize()
    {
        object data = Resources.Load("ResourcesManifest");
        if (data == null) {
            Debug.LogError("Resources Manifest File not found.  Please ensure your Resources Path is specified under the Tools -> Generate Resources Manifest menu, and generate the manifest.");
            return;
        }
        string assetString = data.ToString();

        // Stripping carriage returns keeps them from ending up in the last name of each line.
        string[] entries = assetString.Replace("\r", string.Empty).Split('\n');
        foreach (string entry in entries)
        {
            manifest.AddFile(entry);
        }
        // Calling Initialize again adds every entry a second time.
        dataFound = true;
    }

    public List<string> GetFolderContents(string path, bool includeSubFolders = false)
    {
        // Before Initialize this returns null, not an empty list.
        if (!dataFound) {
            Debug.Log("Error:  Data was not loaded");
            return null;
        }

        return manifest.GetFolderContents(path, includeSubFolders, false);
    }

    public List<string> GetFolderContentsFullPath(string path, bool includeSubFolders = false)
    {
        if (!dataFound) {
            Debug.Log("Error:  Data was not loaded");
            return null;
        }

        return manifest.GetFolderContents(path, includeSubFolders, true);
    }

    /// <summary>
    /// There is no loaded check here; on an empty tree the lookup returns false.
    /// </summary>
    public bool FilePathExists(string path)
    {
        return manifest.FilePathExists(path);
    }

    public bool FileExists(string path)
    {
        return manifest.FileExists(path);
    }

    public IEnumerable<string> getAllRootFolders()
    {
        return manifest.getAllRootFolders();
    }
}
