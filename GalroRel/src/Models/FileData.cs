/*
 * Describes a file by path, modify time and deleted flag, and supplies two equality comparers for
 * sets and lookups. The full comparer matches path, time string and flag exactly, and the partial
 * comparer matches path only, ignoring letter case.
 */
using System;
using System.Collections.Generic;

namespace GalroRel.Models
{
    public class FileData
    {
        public bool deleted;


        public string filePath { get; private set; }
        public DateTime modifyDate { get; private set; }
        public string modifyDateString { get; private set; }


        //
        // Construction
        //
        public FileData(string filePath, DateTime modifyDate, bool deleted)
        {
            this.filePath = filePath;
            this.modifyDate = modifyDate;
            // this is done because any ms above 4 places is rounded
            // the string does not have an issue on date comparison
            modifyDateString = modifyDate.ToString("ddMMyyyyHHmmssfff");
            this.deleted = deleted;
        }

    }

    
    
    public class FileDataComparer : IEqualityComparer<FileData?>
    {
        public bool Equals(FileData? x, FileData? y)
        {
            //exact
            if(x == y)
            {
                return true;
            }

            //either null
            if(x == null || y == null)
            {
                return false;
            }

            // deleted takes part in equality but not in GetHashCode, which stays consistent
            // because equal objects still share path and time string.
            return( (x.filePath == y.filePath) && (x.modifyDateString == y.modifyDateString) && (x.deleted == y.deleted) );
        }


        public int GetHashCode(FileData? data)
        {
            //null
            if(data == null)
            {
                return 0;
            }

            int hashFilePath = data.filePath.GetHashCode();
            int hashModifyDate = data.modifyDateString.GetHashCode();
            // XOR of the two string hashes; equal items always produce the same value because both
            // inputs are equal.
            return hashFilePath ^ hashModifyDate;
        }
    }
    
    
    public class FileDataPartialComparer: IEqualityComparer<FileData?>
    {
        public bool Equals(FileData? x, FileData? y)
        {
            //exact
            if(x == y)
            {
                return true;
            }

            //either null
            if(x == null || y == null)
            {
                return false;
            }

            // Paths that differ only in case match, for example C:\A.txt and c:\a.txt; ToUpper
            // here uses the current culture, and GetHashCode below upper-cases the same way to
            // stay consistent.
            return(x.filePath.ToUpper() == y.filePath.ToUpper());
        }


        public int GetHashCode(FileData? data)
        {
            //null
            if(data == null)
            {
                return 0;
            }

            return data.filePath.ToUpper().GetHashCode();
        }
    }

}
