/*
 * Resolves the pictures folder and per-Guid picture paths, and moves a temporary file to its Guid
 * path, returning a string.
 */
using System;

namespace LeadershipOIApp.Services.Interfaces
{
    public interface IPathService
    {
        string PicturesFolder { get; }

        string GetPicturePath(Guid id);

        string MoveFromTempPath(string tempPath, Guid id);
    }
}
