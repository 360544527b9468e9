namespace Zallavio.SearchEngine.Web
{
    using Microsoft.AspNetCore.Hosting;
    using System;
    using System.IO;
    public partial class FlexiFilePath
    {
        private readonly IHostingEnvironment _hostingEnvironment;
        private PathMode _filePathType;
        private string _flexiPath;

        #region Private methods

        /// <summary>
        /// Given relative path will generate a full path (assuming a website path relative to root dir)
        /// </summary>
        /// <param name="path">A Server relative path like ~/folder/folder/file.ext</param>
        /// <returns>Full server path like C:/website/folder/folder/file.ext</returns>
        private string MapFile(string path)
        {
            //normalise to server path if path starts with ~/
            if (path.StartsWith("~/"))
            {
                path = path.Substring(2);
                if (String.IsNullOrEmpty(_hostingEnvironment.WebRootPath))
                {
                    // Fills in an empty WebRootPath on the shared hosting environment, so later
                    // callers see the current directory as web root too.
                    _hostingEnvironment.WebRootPath = Directory.GetCurrentDirectory();
                }
                // Example: web root C:/site and "~/data/a.txt" give C:/site/data/a.txt; paths
                // without "~/" come back unchanged.
                return Path.Combine(_hostingEnvironment.WebRootPath, path);
            }
            else return path;
        }

        #endregion
        /// <summary>
        /// Constructor, for storing a file path that might be one of two types:
        /// 1. webserver path (e.g. ~/folder/file.txt or an http:// URL)
        /// 2. diskpath (e.g. c:/folder/file.txt)
        /// </summary>
        /// <param name="flexiPath"></param>
        public FlexiFilePath(String flexiPath, IHostingEnvironment hostingEnvironment)
        {
            _flexiPath = flexiPath;
            _filePathType = PathMode.flexiPath;
            this._hostingEnvironment = hostingEnvironment;
        }

        /// <summary>
        /// Constructor, for storing a disk path (e.g. c:/folder/file.txt)
        /// </summary>
        /// <param name="flexiPath"></param>
        public FlexiFilePath(String flexiPath)
        {
            _flexiPath = flexiPath;
            _filePathType = PathMode.filePath;
        }

        public void SetFlexiPath(String newPath)
        {
            this._flexiPath = newPath;
        }

        public  string FlexiPath //If the path starts with ~ then it's a webserver path, otherwise it's disk based.                
        {
            get
            {
                return _flexiPath;
            }           
        }

        public  string AbsoluteFilePath //If the path starts with ~ then it's a webserver path, otherwise it's disk based.                
        {
            get
            {
                // Disk-path instances have no hosting environment, so they must never reach
                // MapFile.
                if (_filePathType == PathMode.filePath)
                {
                    return _flexiPath;
                }
                else
                {
                    try
                    {
                        if (_flexiPath.StartsWith("http://"))
                            return _flexiPath;
                        else
                            return MapFile(_flexiPath);
                    }
                    catch (ArgumentException)
                        
                    {
                        //this is invalid to mappath. continue
                    }
                    catch (InvalidOperationException e)
                    {
                        throw new ApplicationException("Path Unavailable: " + _flexiPath + ". Is the path relative to the web context? If your path starts with ~ it should be! If you're trying to access something in App Data, make sure to use its id in the Resources folder! Exception Message:" + e.Message, e);
                    }
                    // Reached only after an ArgumentException from mapping; the raw path is
                    // returned as given.
                    return _flexiPath; //if all else fails return the path, assume it's accessible
                }
            }
        }

        public override string ToString()
        {
            return _flexiPath;
        }

        public FlexiFilePath Clone()
        {
            FlexiFilePath retVal = null;
            // Keeps the mode, so a clone of a disk path still has no hosting environment.
            if (this._filePathType == PathMode.flexiPath)
            {
                retVal = new FlexiFilePath(this._flexiPath, _hostingEnvironment);
            }
            else
            {
                //_filePathType == filePath
                retVal = new FlexiFilePath(this._flexiPath);
            }
            return retVal;
        }
    }
}
