using System;
using System.IO;
using LeadershipOIApp.Services.Interfaces;

namespace LeadershipOIApp.Linux.Services
{
    /// <summary>
    /// Pictures are kept as "&lt;id&gt;.jpg" in a Pictures folder of the app's data folder.
    /// </summary>
    public class PathService : IPathService
    {
        public string PicturesFolder => Directory.CreateDirectory(Path.Combine(StorageService.DataFolder, "Pictures")).FullName;

        public string GetPicturePath(Guid id) => Path.Combine(PicturesFolder, id + ".jpg");

        public string MoveFromTempPath(string tempPath, Guid id)
        {
            var path = GetPicturePath(id);
            File.Move(tempPath, path, true);
            return path;
        }
    }
}
