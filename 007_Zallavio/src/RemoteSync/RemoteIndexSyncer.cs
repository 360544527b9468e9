/*
 * Compares the file list of a remote index location with a local index directory to decide what to
 * fetch or publish. Verify reads the remote listing once, caches it, and records whether every
 * remote file name exists locally. DownloadMissing and GetIndexDirectories call Verify first if it
 * hasn't run yet, then work from that cached list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RemoteSync
{
    class RemoteIndexSyncer
    {

        private IndexTransportCore.IRemoteSource _upload;
        private string _localPath;
        private Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher.Logger _log;
        /// <summary>
        /// _onlyCFS is true only when Verify found every remote file locally; DownloadMissing then
        /// requests just the .cfs files.
        /// </summary>
        private bool _optimizeConfirmed=false,_onlyCFS=false; //only CFS first
        private string[] _remoteIndexDirectoryList;

        public RemoteIndexSyncer(IndexTransportCore.IRemoteSource upload, string localPath, Zallavio.SearchEngine.Web.IndexManagerTool2.Content.Publish.Republisher.Logger logger)
        {
            this._upload = upload;            
            this._localPath = localPath;
            this._log = logger;
        }

        
        public bool Verify()
        {            
            _log.Log("Verifying that the index contains the right number of fragments...");
            _remoteIndexDirectoryList = _upload.GetRemoteIndexDirectoryList();

            String[] localFiles = Directory.GetFiles(this._localPath);
            bool OK = false;
            // Stops at the first remote name that has no local file of the same name. Only file
            // names are compared, not sizes or contents. With an empty remote list the loop never
            // runs and OK stays false.
            foreach (String file in _remoteIndexDirectoryList)
            {
                OK = false;
                foreach (String localFile in localFiles)
                {                    
                    if (Path.GetFileName(localFile) == file)
                    {
                        OK = true;
                    }
                }
                if (!OK)
                    break;
            }
            _optimizeConfirmed = true;
            _onlyCFS = OK;
            return OK;
        }

        public bool DownloadMissing()
        {
            if (!_optimizeConfirmed)
                Verify(); //required to set the '_onlyCFS' flag
            // Checked after Verify, so an empty remote listing counts as success even though
            // Verify returned false for it.
            if (_remoteIndexDirectoryList == null || _remoteIndexDirectoryList.Length == 0)
            {
                _log.Log("Local directory empty, nothing to upload... assuming job ok");
                return true;
            }
            if (!_onlyCFS)
            {
                _log.Log("Index Damage Detected, Resending All Fragments");
                return _upload.Download(_remoteIndexDirectoryList);
            }
            else
            {
                _log.Log("Verified OK (Optimized) - Resending only optimized cfs files");
                List<string> cfsList = new List<string>(10);
                // The extension check is case-insensitive, so 0.CFS and 0.cfs both match.
                foreach (string fileName in _remoteIndexDirectoryList)
                    if (fileName.ToLowerInvariant().EndsWith(".cfs"))
                        cfsList.Add(fileName);
                return _upload.Download(cfsList.ToArray());
            }
        }

        public string[] GetIndexDirectories()
        {
            if (!_optimizeConfirmed)
                Verify();

            int number;
            List<string> cfsList = new List<string>(10);
            foreach (string fileName in _remoteIndexDirectoryList)
            {
                // Keeps only names whose part before the extension parses as an Int32. For
                // example, 12.cfs is kept, while segments and _0.cfs are dropped.
                if (Int32.TryParse(Path.GetFileNameWithoutExtension(fileName), out number))
                {
                    cfsList.Add(fileName);//Files must be named as numbers
                }
            }
            return cfsList.ToArray();
        }
    }
}
