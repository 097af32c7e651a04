/*
 * Answers whether a path can be read or written by attempting that access: listing or creating a
 * throwaway file for a directory, and opening the file otherwise. Access and I/O failures give
 * false; other exception types reach the caller.
 */
using System;
using System.IO;

namespace TelveLix.Utils
{
  internal static class FileUtils
  {
    public enum AccessType
    {
      Read,
      Write
    }

    /// <summary>
    ///  Tells whether the file or directory can be opened for the given access, by trying it.
    /// </summary>
    public static bool HasPermission( String path, AccessType access )
    {
      try
      {
        if( Directory.Exists( path ) )
        {
          if( access == AccessType.Read )
          {
            Directory.GetFileSystemEntries( path );
            return true;
          }
          String probe = Path.Combine( path, Path.GetRandomFileName() );
          using( File.Create( probe, 1, FileOptions.DeleteOnClose ) )
          {
          }
          return true;
        }
        // A missing file makes FileMode.Open throw FileNotFoundException, which is an IOException,
        // so the result is false.
        using( File.Open( path, FileMode.Open, access == AccessType.Write ? FileAccess.Write : FileAccess.Read, FileShare.ReadWrite ) )
        {
        }
        return true;
      }
      catch( UnauthorizedAccessException )
      {
        return false;
      }
      catch( IOException )
      {
        return false;
      }
    }
  }
}
