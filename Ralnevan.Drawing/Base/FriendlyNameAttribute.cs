using System;

namespace Ralnevan.Drawing.Base
{
    /// <summary>
    /// FriendlyNameAttribute is used to provide a text name used for UI purposes. E.g. the UI Toolbox and the context menu.
    /// </summary>
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Virtual so a subclass can resolve the text each time it is read instead of storing it at
        /// construction.
        /// </summary>
        public virtual string Name { get; private set; }
    }

    /// <summary>
    /// Same as the FriendlyNameAttribute, but Name is returned by a localized lookup from the resource file.
    /// </summary>
    /// <remarks>Name in the ctor is used as a key into the resource file for localization.</remarks>
    class LocalizedFriendlyNameAttribute : FriendlyNameAttribute
    {
        public LocalizedFriendlyNameAttribute(string friendlyNameKey)
            : base(friendlyNameKey)
        { }

        public override string Name
        {
            get
            {
                // ResourceManager.GetString returns null when the key has no entry, so a missing
                // resource gives a null Name rather than the key.
                return StringResources.ResourceManager.GetString(base.Name);        // "Name" is the friendly name key.
            }
        }
    }

}
