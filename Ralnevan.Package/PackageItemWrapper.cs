/*
 * Wraps a PackageItem for property-grid style editing, where Browsable and ReadOnly attributes
 * decide which members appear and which can be edited. Path and Data read and write through to the
 * wrapped item, and DataSize calls GetData on each read. Type, Description and EntryType are
 * stored only in the wrapper. Subclasses expose File's Target, User and Mode, or only mark Path as
 * read-only.
 */
using System;

namespace Ralnevan.Package
{
    /// <summary>
    /// Holds a reference to the item, so edits made through the wrapper change the object the
    /// builder later serializes.
    /// </summary>
    public class PackageItemWrapper
    {
        protected PackageItem _PackageItem = null;
        /// <summary>
        /// Set only through the Type property; the wrapper never derives it from the item.
        /// </summary>
        protected FileType.FileTypes _Type;
        /// <summary>
        /// Not passed on to the item; PackageBuilder takes entry types from the item's class
        /// instead.
        /// </summary>
        protected enumEntryType _entryType;

        public virtual string Path
        {
            get
            {
                return ( _PackageItem.Path );
            }
            set
            {
                _PackageItem.Path = ( value );
            }
        }

        [System.ComponentModel.Browsable(false)]
        public FileType.FileTypes Type
        {
            get
            {
                return ( _Type );
            }
            set
            {
                _Type = ( value );
            }
        }

        string _Description;

        [System.ComponentModel.Browsable(false)]
        public string Description
        {
            get
            {
                return ( _Description );
            }
            set
            {
                _Description = ( value );
            }
        }

        public enumEntryType EntryType
        {
            get
            {
                return _entryType;
            }
            set
            {
                _entryType = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public byte[] Data
        {
            get
            {
                // The getter goes through GetData while the setter assigns the Data member, so
                // reads reflect however the item builds its bytes.
                return ( _PackageItem.GetData() );
            }
            set
            {
                _PackageItem.Data = ( value );
            }
        }

        [System.ComponentModel.Browsable(false)]
        public PackageItem PackageItem
        {
            get
            {
                return ( _PackageItem );
            }
        }

        [System.ComponentModel.ReadOnly(true)]
        public int DataSize
        {
            get
            {
                // Calls GetData on every read, so the size follows the current data.
                return ( _PackageItem.GetData().Length );
            }
        }


        public PackageItemWrapper(PackageItem pi)
        {
            // A null item is accepted here; any later member that touches it then throws
            // NullReferenceException.
            _PackageItem = ( pi );
        }

        public byte[] GetData()
        {
            return ( _PackageItem.GetData() );
        }
    }

    public class PackageItemWrapperFile: PackageItemWrapper
    {
        /// <summary>
        /// Hidden and read-only in the grid because TargetPath keeps it in step.
        /// </summary>
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Browsable(false)]
        public override string Path
        {
            get
            {
                return ( base.Path );
            }
            set
            {
                base.Path = ( value );
            }
        }

        public string TargetPath
        {
            get
            {
                return ( ( (File)_PackageItem ).Target );
            }
            set
            {
                ( (File)_PackageItem ).Target = ( value );
                // Keeps Path equal to the target so both show the same value.
                Path = ( value );
            }
        }

        public string User
        {
            get
            {
                return ( ( (File)_PackageItem ).User );
            }
            set
            {
                ( (File)_PackageItem ).User = ( value );
            }
        }

        /// <summary>
        /// Kept as text; PackageBuilder parses it as octal when building, so "644" becomes 420.
        /// </summary>
        public string Mode
        {
            get
            {
                return ( ( (File)_PackageItem ).Mode );
            }
            set
            {
                ( (File)_PackageItem ).Mode = ( value );
            }
        }

        /// <summary>
        /// Taking a File here is what lets the File-specific properties cast safely.
        /// </summary>
        public PackageItemWrapperFile(File pi)
            : base(pi)
        {}
    }

    public class PackageItemWrapperReadonly: PackageItemWrapper
    {
        /// <summary>
        /// ReadOnly affects only the property grid; code can still assign Path.
        /// </summary>
        [System.ComponentModel.ReadOnly(true)]
        public override string Path
        {
            get
            {
                return ( base.Path );
            }
            set
            {
                base.Path = ( value );
            }
        }

        public PackageItemWrapperReadonly(PackageItem pi)
            : base(pi)
        {}
    }

    /// <summary>
    /// Marker with no members; any effect comes from code that looks for it on fields such as those
    /// of CompHeader.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EndianSwapAttribute: Attribute
    {
        public EndianSwapAttribute()
        {
        }
    }
}
