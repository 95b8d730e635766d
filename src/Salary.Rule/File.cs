/*
 * Serializable data holder for a file record with a Guid ID and a set of descriptive string
 * properties. Every string property turns null into "" in both its getter and its setter, so
 * callers never read null from them.
 */
using System;



namespace Salary.Rule
{
    [Serializable]
    public class File
    {

        /// <summary>
        /// Stays Guid.Empty unless the Guid constructor or the setter assigns it.
        /// </summary>
        private Guid _ID = Guid.Empty;

        public Guid ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        private string _FileName;

        public string FileName
        {
            get 
            {
                // The backing fields start as null, so the first read replaces null with "" and
                // stores it.
                if (_FileName == null) _FileName = "";
                return _FileName;
            }
            set 
            {
                // Assigning null stores "" instead.
                if (value == null) value = "";
                _FileName = value; 
            }
        }

        private string _FileNum;

        public string FileNum
        {
            get 
            {
                if (_FileNum == null) _FileNum = "";
                return _FileNum;
            }
            set 
            {
                if (value == null) value = "";
                _FileNum = value; 
            }
        }

        private string _FileDept;

        public string FileDept
        {
            get 
            {
                if (_FileDept == null) _FileDept = "";
                return _FileDept;
            }
            set
            {
                if (value == null) value = "";
                _FileDept = value; 
            }
        }

        private string _FileAccepter;

        public string FileAccepter
        {
            get 
            {
                if (_FileAccepter == null) _FileAccepter = "";
                return _FileAccepter;
            }
            set 
            {
                if (value == null) value = "";
                _FileAccepter = value; 
            }
        }

        /// <summary>
        /// The date is kept as plain text and is never parsed or checked as a date.
        /// </summary>
        private string _FileDate;

        public string FileDate
        {
            get 
            {
                if (_FileDate == null) _FileDate = "";
                return _FileDate;
            }
            set
            {
                if (value == null) value = "";
                _FileDate = value; 
            }
        }

        private string _KeyWord;

        public string KeyWord
        {
            get 
            {
                if (_KeyWord == null) _KeyWord = "";
                return _KeyWord;
            }
            set 
            {
                if (value == null) value = "";
                _KeyWord = value; 
            }
        }

        private string _FileDir;

        public string FileDir
        {
            get 
            {
                if (_FileDir == null) _FileDir = "";
                return _FileDir;
            }
            set 
            {
                if (value == null) value = "";
                _FileDir = value; 
            }
        }
        public File()
        {
        }
        /// <summary>
        /// Sets only the ID; every string property still reads as "".
        /// </summary>
        public File(Guid id)
        {
            this._ID = id;
        }
    }
}
