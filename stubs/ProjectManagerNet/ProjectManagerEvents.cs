// Stand-in for the ProjectManagerNet library: the host's exception and the event arguments that
// a Style raises when its values or collections change.
using System;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;

namespace Pelrenor.PersonalISOGEN.ProjectManagerNet
{
    /// <summary>
    /// Thrown when a style value can't be set.
    /// </summary>
    public class ProjectManagerException : Exception
    {
        public ProjectManagerException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A section property changed; the element is the property's configuration.
    /// </summary>
    public class ProjectManagerSetPropertyEventArgs : EventArgs
    {
        internal ProjectManagerSetPropertyEventArgs(StyleConfigurationElement element)
        {
            StyleConfigurationElement = element;
        }

        public StyleConfigurationElement StyleConfigurationElement { get; private set; }
    }

    /// <summary>
    /// A member was added at Index; the element is the collection's member definition.
    /// </summary>
    public class ProjectManagerAddMemberEventArgs : ProjectManagerSetPropertyEventArgs
    {
        internal ProjectManagerAddMemberEventArgs(StyleConfigurationElement element, int index)
            : base(element)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }

    /// <summary>
    /// The member at Index was removed; the element is the collection's member definition.
    /// </summary>
    public class ProjectManagerRemoveMemberEventArgs : ProjectManagerAddMemberEventArgs
    {
        internal ProjectManagerRemoveMemberEventArgs(StyleConfigurationElement element, int index)
            : base(element, index)
        {
        }
    }

    /// <summary>
    /// The member at Index moved to DestIndex. Nothing in the stand-in moves members.
    /// </summary>
    public class ProjectManagerMoveMemberEventArgs : ProjectManagerAddMemberEventArgs
    {
        internal ProjectManagerMoveMemberEventArgs(StyleConfigurationElement element, int index, int destIndex)
            : base(element, index)
        {
            DestIndex = destIndex;
        }

        public int DestIndex { get; private set; }
    }

    /// <summary>
    /// A property of the member at Index changed; the element is the member property's
    /// configuration and PreviousValue the old value as text.
    /// </summary>
    public class ProjectManagerSetMemberPropertyEventArgs : ProjectManagerAddMemberEventArgs
    {
        internal ProjectManagerSetMemberPropertyEventArgs(StyleConfigurationElement element, int index, string propertyName, string previousValue)
            : base(element, index)
        {
            PropertyName = propertyName;
            PreviousValue = previousValue;
        }

        public string PropertyName { get; private set; }

        public string PreviousValue { get; private set; }
    }
}
