/*
 * Builds a zip archive from a list of files and folders with DotNetZip, optionally
 * password-protected, and saves it to the given path.
 */
using Ionic.Zip;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.DTO;
using System;
using System.Collections.Generic;
using System.IO;

namespace RalbeTec.Core.BL
{
    public class ZipClient
    {
        public bool CreateZip(IEnumerable<ZipMetadata> files, string zipFileToCreate, string password = null)
        {
            try
            {
                using (ZipFile zip = new ZipFile())
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        // Set before any entry is added, so every entry added afterwards is
                        // encrypted with it.
                        zip.Password = password;
                    }



                    foreach (var file in files)
                    {
                        Logger.LogInfo($"Adding {file.Path}...");

                        if (file.IsDirectory)
                        {
                            DirectoryInfo di = new DirectoryInfo(file.Path);
                            // The folder's contents go under a top-level entry named after the
                            // folder.
                            zip.AddDirectory(di.FullName, di.Name);
                        }

                        else
                            zip.AddFile(file.Path, "");
                    }


                    zip.Save(zipFileToCreate);

                    
                }
            }

            catch (Exception e)
            {
                Logger.LogError(e.Message, e);

                // A disk-full error becomes a plain Exception with a message for the user; all
                // other errors are rethrown.
                if (Utils.IsDiskFull(e))
                    throw new Exception("Not enough disk space.Please free up more room on your Drive, before zipping again.");


                throw e;
            }
            // Only true is ever returned; every failure throws instead.
            return true;

        }
    }
}
