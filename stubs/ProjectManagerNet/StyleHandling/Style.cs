// Stand-in for the ProjectManagerNet library: a style file read against its application schema,
// its values kept in memory and written back, and the host's events on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;

namespace Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling
{
    public static class ISOGENSwitchType
    {
        public const int None = 0;
    }

    [Flags]
    public enum StyleState
    {
        None = 0,
        SyncFlagged = 1
    }

    public class StyleVersionMigrationEventArgs : EventArgs
    {
    }

    public class Style
    {
        private PropertySection _rootPropertySection;

        public Style(ConfigConnection configConnection, string templatePath, string owner)
        {
            ConfigConnection = configConnection;
            StyleTemplatePath = templatePath;
            Owner = owner;
            AttributeMap = new AttributeMap(configConnection.AttributeMapEntries(owner));
        }

        public event EventHandler<ProjectManagerSetPropertyEventArgs> SetPropertyEvent;
        public event EventHandler<ProjectManagerAddMemberEventArgs> AddMemberEvent;
        public event EventHandler<ProjectManagerRemoveMemberEventArgs> RemoveMemberEvent;
        public event EventHandler<ProjectManagerMoveMemberEventArgs> MoveMemberEvent
        {
            add { }
            remove { }
        }
        public event EventHandler<ProjectManagerSetMemberPropertyEventArgs> SetMemberPropertyEvent;
        public event EventHandler StyleStateChangedEvent;
        public event EventHandler<StyleVersionMigrationEventArgs> StyleVersionMigrationEvent;

        public ConfigConnection ConfigConnection { get; private set; }
        public string Owner { get; private set; }
        public string StyleTemplatePath { get; private set; }
        public StyleState StyleState { get; private set; }
        public AttributeMap AttributeMap { get; private set; }

        public string StyleTemplateName
        {
            get { return Path.GetFileNameWithoutExtension(StyleTemplatePath); }
        }

        public bool CanWrite
        {
            get { return File.Exists(StyleTemplatePath) && (File.GetAttributes(StyleTemplatePath) & FileAttributes.ReadOnly) == 0; }
        }

        /// <summary>
        /// Reads the style file on first use; a file written below the schema's Version raises
        /// StyleVersionMigrationEvent then.
        /// </summary>
        public PropertySection RootPropertySection
        {
            get
            {
                if (_rootPropertySection == null)
                {
                    XElement values = XDocument.Load(StyleTemplatePath).Root;
                    _rootPropertySection = new PropertySection(this, ConfigConnection.RootSection, "", values);
                    if (((int?)values.Attribute("Version") ?? 0) < ConfigConnection.Version && StyleVersionMigrationEvent != null)
                    {
                        StyleVersionMigrationEvent(this, new StyleVersionMigrationEventArgs());
                    }
                }

                return _rootPropertySection;
            }
        }

        /// <summary>
        /// The section at a dotted path, the same instance the tree holds; null if none.
        /// </summary>
        public PropertySection OpenPropertySection(string path)
        {
            return RootPropertySection[path] as PropertySection;
        }

        /// <summary>
        /// The visible sections, collections and properties, with their names and no values.
        /// </summary>
        public string GetStyleHierarchyAsXml()
        {
            return GetHierarchy("Style", StyleTemplateName, ConfigConnection.RootSection).ToString();
        }

        private static XElement GetHierarchy(string kind, string name, StyleConfigurationElement configuration)
        {
            var element = new XElement(kind, new XAttribute("Name", name ?? ""), new XAttribute("DisplayName", configuration.DisplayName ?? ""));
            foreach (StyleConfigurationProperty property in configuration.Properties.Where(x => x.Visible))
            {
                element.Add(new XElement("Property", new XAttribute("Name", property.Name), new XAttribute("DisplayName", property.DisplayName ?? "")));
            }

            var section = configuration as StyleConfigurationSection;
            if (section != null)
            {
                foreach (StyleConfigurationSection child in section.Sections.Where(x => x.Visible))
                {
                    element.Add(GetHierarchy(child.Collections.Collection == null ? "Section" : "Collection", child.Name, child));
                }

                if (section.Collections.Collection != null)
                {
                    element.Add(GetHierarchy("Member", section.Collections.Collection.Name, section.Collections.Collection));
                }
            }

            return element;
        }

        /// <summary>
        /// True when every value is valid.
        /// </summary>
        public bool Export()
        {
            return RootPropertySection.IsValid();
        }

        /// <summary>
        /// Writes the values in the style file format with the schema's Version.
        /// </summary>
        public void SaveXml(string filePath)
        {
            var root = new XElement("Style", new XAttribute("Version", ConfigConnection.Version));
            RootPropertySection.WriteTo(root);
            new XDocument(root).Save(filePath);
            if (StyleState.HasFlag(StyleState.SyncFlagged))
            {
                StyleState &= ~StyleState.SyncFlagged;
                RaiseStyleStateChanged();
            }
        }

        internal void OnPropertySet(PropertySection section, StyleConfigurationProperty property, string previousValue)
        {
            var member = section as PropertyCollectionMember;
            if (member == null)
            {
                if (SetPropertyEvent != null)
                {
                    SetPropertyEvent(this, new ProjectManagerSetPropertyEventArgs(property));
                }
            }
            else if (SetMemberPropertyEvent != null)
            {
                SetMemberPropertyEvent(this, new ProjectManagerSetMemberPropertyEventArgs(property, member.Index, property.Name, previousValue));
            }

            Flag();
        }

        internal void OnMemberAdded(StyleConfigurationCollection memberConfiguration, int index)
        {
            if (AddMemberEvent != null)
            {
                AddMemberEvent(this, new ProjectManagerAddMemberEventArgs(memberConfiguration, index));
            }

            Flag();
        }

        internal void OnMemberRemoved(StyleConfigurationCollection memberConfiguration, int index)
        {
            if (RemoveMemberEvent != null)
            {
                RemoveMemberEvent(this, new ProjectManagerRemoveMemberEventArgs(memberConfiguration, index));
            }

            Flag();
        }

        /// <summary>
        /// The first change after a load or save sets SyncFlagged.
        /// </summary>
        private void Flag()
        {
            if (!StyleState.HasFlag(StyleState.SyncFlagged))
            {
                StyleState |= StyleState.SyncFlagged;
                RaiseStyleStateChanged();
            }
        }

        private void RaiseStyleStateChanged()
        {
            if (StyleStateChangedEvent != null)
            {
                StyleStateChangedEvent(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The host's attribute names mapped to ISOGEN's, for the style's owner.
    /// </summary>
    public class AttributeMap
    {
        private readonly List<XElement> _entries;

        internal AttributeMap(IEnumerable<XElement> entries)
        {
            _entries = entries.ToList();
        }

        public string GetIsogenAttribute(string hostAttribute)
        {
            return Find("Host", hostAttribute, "Isogen");
        }

        public string GetHostAttribute(string isogenAttribute)
        {
            return Find("Isogen", isogenAttribute, "Host");
        }

        private string Find(string from, string name, string to)
        {
            XElement entry = _entries.FirstOrDefault(x => string.Equals((string)x.Attribute(from), name, StringComparison.OrdinalIgnoreCase));
            return entry == null ? null : (string)entry.Attribute(to);
        }
    }
}
