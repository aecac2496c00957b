/*
 * Wraps a project-manager style object: it exposes the style's paths and state, resolves dotted
 * paths such as "A.B[2].C" into style nodes and properties, and turns the style's change events
 * into property and collection notifications. It also keeps a set of changed paths. A private
 * observer subscribes to the style's events but holds the model only weakly. A static weak table
 * ties the observer's lifetime to the model's, and the finalizer unsubscribes it. When an entry in
 * Supplementary.ReportFiles is added or edited, the model also marks the Enabled, Append and Path
 * properties of the section that the entry's file type maps to.
 */
using System;
using CommonServiceLocator;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using Pelrenor.PersonalISOGEN.ProjectManagerNet;
using System.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using RuntimeBinder = Microsoft.CSharp.RuntimeBinder;
using System.Collections.Specialized;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    public class StyleModel : StyleNode, IStyleModel
    {
        private readonly Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.Style _style;
        /// <summary>
        /// Full paths recorded by the event handlers since construction; a SortedSet keeps them
        /// ordered and stores each path once.
        /// </summary>
        private readonly SortedSet<string> _changedProperties;

        public string Name { get { return _style.StyleTemplateName; }}
        public string TemplatePath { get { return _style.StyleTemplatePath; } }
        /// <summary>
        /// Reads only the first schema of the style's configuration connection.
        /// </summary>
        public string AppSchemaPath { get { return _style.ConfigConnection.Schemas[0].FullPath; } }
        public string AttributeMapContext { get { return _style.Owner; } }
        public string HierarchyAsXml { get { return _style.GetStyleHierarchyAsXml(); } }
        public bool StyleWasMigrated { get; private set; }
        public bool CanWriteStyle { get { return _style.CanWrite; } }

        public Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.Style ProjectManagerStyle { get { return _style; } }

        internal StyleModel(Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.Style style)
        {
            _style = style;
            _changedProperties = new SortedSet<string>();
            // Registers the observer in the static weak table keyed on this model, so the table
            // keeps the observer for as long as the model lives without keeping the model itself
            // alive.
            _styleObservers.Add(this, new StyleObserver(_style, this));
            Section = style.RootPropertySection;
            // Cleared after the root section is assigned, so anything recorded while wiring up the
            // section is dropped and a new model starts with an empty change list.
            _changedProperties.Clear();
        }

        /// <summary>
        /// Runs once the model is collected and removes the observer's handlers from the style.
        /// Until then, the style's delegate lists keep the observer alive even though the model is
        /// unreachable.
        /// </summary>
        ~StyleModel()
        {
            StyleObserver observer;
            if (_styleObservers.TryGetValue(this, out observer))
            {
                observer.Detach();
            }
        }

        /// <summary>
        /// True only when the SyncFlagged bit is set in StyleState, whatever other bits are also
        /// set.
        /// </summary>
        public bool ShouldWriteStyle { get { return ((ProjectManagerStyle.StyleState & ProjectManagerNet.StyleHandling.StyleState.SyncFlagged) == ProjectManagerNet.StyleHandling.StyleState.SyncFlagged); } }

        public StyleProperty GetStyleProperty(string propertyPath)
        {
            // Splits at the last dot: "Supplementary.ReportFiles[0].FileType" gives node path
            // "Supplementary.ReportFiles[0]" and name "FileType". A path without a dot gives an
            // empty node path, which GetStyleNode resolves to this model.
            string nodePropertyPath = propertyPath.Contains('.') ? propertyPath.Substring(0, propertyPath.LastIndexOf('.')) : "";
            StyleNode node = GetStyleNode(nodePropertyPath);
            if (node == null)
            {
                return null;
            }

            string name = propertyPath.Contains('.') ? propertyPath.Substring(propertyPath.LastIndexOf('.') + 1) : propertyPath;
            // Returns null rather than a property object when the resolved node has no descriptor
            // of that name.
            if (node.GetPropertyDescriptor(name) == null)
            {
                return null;
            }

            return new StyleProperty(node, name);
        }

        public StyleNode GetStyleNode(string propertyPath)
        {
            // A null or empty path resolves to the model itself, which is the root node.
            StyleNode currentNode = this;
            if (!string.IsNullOrEmpty(propertyPath))
            {
                // Each segment steps one level down: for "A.B[2].C", segment "B[2]" reads
                // collection B and takes its element 2, then "C" is read from that element.
                string[] names = propertyPath.Split('.');
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i].EndsWith("]"))
                    {
                        // Collection
                        string collectionName = names[i].Substring(0, names[i].IndexOf("["));
                        StyleCollectionNode collectionNode = currentNode.GetPropertyValue(collectionName) as StyleCollectionNode;
                        // The index is the text between the first '[' and the first ']', so
                        // "Items[12]" yields 12; int.Parse throws if that text is not a number.
                        int index = int.Parse(names[i].Substring(names[i].IndexOf("[") + 1, names[i].IndexOf("]") - names[i].IndexOf("[") - 1));
                        // A missing value, or one that is not a collection node, ends the walk
                        // with null.
                        currentNode = collectionNode == null ? null : collectionNode[index];
                    }
                    else
                    {
                        // A value that is not itself a StyleNode, such as a plain property value,
                        // also yields null.
                        currentNode = currentNode.GetPropertyValue(names[i]) as StyleNode;
                    }

                    // Stops at the first segment that fails, so the whole lookup returns null.
                    if (currentNode == null)
                    {
                        break;
                    }
                }
            }

            return currentNode;
        }

        public Models.AText GetAText(int isogenId)
        {
            // Looks up the configuration's AText default by its numeric id and wraps it with this
            // model as owner.
            Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration.ConfigurationATextDefault atextDefault = ProjectManagerStyle.ConfigConnection.ATextDefaults[isogenId];
            return new Models.AText(this, atextDefault);
        }

        public Models.ReportDefinition GetReportDefinition(string name)
        {
            // Looks up a supplementary report definition by name and wraps it with this model as
            // owner.
            Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration.ConfigurationSupplementaryReportDefinition reportDef = ProjectManagerStyle.ConfigConnection.ReportDefinitions[name];
            return new ReportDefinition(this, reportDef);
        }


        public bool Export() { return _style.Export(); }
        public void SaveTo(string filePath) { _style.SaveXml(filePath); }

        #region Style Events
        private PropertyChangedEventHandler _stylePropertyChanged;
        public event PropertyChangedEventHandler StylePropertyChanged
        {
            add
            {
                // Adding the same delegate a second time throws instead of subscribing it twice;
                // removal has no such check.
                if (_stylePropertyChanged != null && _stylePropertyChanged.GetInvocationList().Contains(value))
                {
                    throw new InvalidOperationException("Same StylePropertyChanged event handler added twice");
                }
                _stylePropertyChanged += value;
            }
            remove
            {
                _stylePropertyChanged -= value;
            }
        }

        /// <summary>
        /// Raised for top-level property sets with the element's full path as the property name.
        /// </summary>
        private void RaiseStylePropertyChanged(string propertyPath)
        {
            if (_stylePropertyChanged != null)
            {
                _stylePropertyChanged(this, new PropertyChangedEventArgs(propertyPath));
            }
        }

        /// <summary>
        /// Raised through the same handler as RaiseStylePropertyChanged; here the name is an
        /// indexed member path built by the set-member handler.
        /// </summary>
        private void RaiseStyleCollectionMemberChanged(string propertyPath)
        {
            if (_stylePropertyChanged != null)
            {
                _stylePropertyChanged(this, new PropertyChangedEventArgs(propertyPath));
            }
        }

        private NotifyCollectionChangedEventHandler _styleCollectionChanged;
        public event NotifyCollectionChangedEventHandler StyleCollectionChanged
        {
            add
            {
                if (_styleCollectionChanged != null && _styleCollectionChanged.GetInvocationList().Contains(value))
                {
                    throw new InvalidOperationException("Same StyleCollectionChanged event handler added twice");
                }
                _styleCollectionChanged += value;
            }
            remove
            {
                _styleCollectionChanged -= value;
            }
        }

        private void RaiseStyleCollectionChangedAdd(string propertyPath, int index)
        {
            if (_styleCollectionChanged != null)
            {
                // The changed item passed to listeners is the path string, not the added element.
                _styleCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, propertyPath, index));
            }
        }
        private void RaiseStyleCollectionChangedRemove(string propertyPath, int index)
        {
            if (_styleCollectionChanged != null)
            {
                _styleCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, propertyPath, index));
            }
        }
        private void RaiseStyleCollectionChangedMove(string propertyPath, int sourceIndex, int destIndex)
        {
            if (_styleCollectionChanged != null)
            {
                // The Move constructor takes the new index before the old one, so destIndex comes
                // first and sourceIndex second.
                _styleCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, propertyPath, destIndex, sourceIndex));
            }
        }

        public event EventHandler StyleStateChanged;
        private void RaiseStyleStateChanged()
        {
            if (StyleStateChanged != null)
            {
                StyleStateChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Exposes the live set rather than a copy, so callers can read it and also add or clear
        /// entries.
        /// </summary>
        public ICollection<string> ChangedProperties { get { return _changedProperties; } }

        private void AddChangedProperty(string propertyPath)
        {
            if (!ChangedProperties.Contains(propertyPath))
            {
                _changedProperties.Add(propertyPath);
            }
        }

        /// <summary>
        /// Report entries map through their FileType to a section path. Editing an entry marks that
        /// section's shadow properties as changed. Example: changing FileType between two types
        /// with different sections marks Enabled, Append and Path on both the old and the new
        /// section, wherever each exists. If both types share a section, only Append is marked.
        /// FilePath marks Path, Enabled marks Enabled, and any other property marks nothing.
        /// </summary>
        private void UpdateReportShadowPropertiesForModify(int index, string propertyName, string previousValue)
        {
            // Report node has changed
            StyleCollectionNode reportNode = (StyleCollectionNode)GetStyleNode("Supplementary.ReportFiles");
            // Read through dynamic binding, so FileType is resolved at runtime on the element's
            // actual type.
            dynamic node = reportNode[index];
            if(node == null)
            {
                return;
            }
            // An entry without a file type maps to no section, so nothing is marked.
            if(string.IsNullOrEmpty(node.FileType))
            {
                return;
            }

            // Update shadow properties of the PM object
            string pmObject;
            StyleNode sectionNode;
            // Resolves the section from the entry's current FileType, which is the value after the
            // edit.
            GetReportPmObjectAndSectionNode(node.FileType, out pmObject, out sectionNode);
            if(propertyName == "FileType")
            {
                string previousPmObject;
                StyleNode previousSectionNode;
                // For a FileType edit, previousValue holds the old file type; for other properties
                // it is not used.
                GetReportPmObjectAndSectionNode(previousValue, out previousPmObject, out previousSectionNode);
                // Two types with no definition both give a null section path and count as the
                // same; the null section nodes then mark nothing.
                if (previousPmObject == pmObject)
                {
                    // Append might have changed
                    if (sectionNode != null && sectionNode.HasPropertyOrSection("Append"))
                    {
                        AddChangedProperty(pmObject + ".Append");
                    }
                }
                else
                {
                    // PM Object has changed
                    // Update the old PM object's state
                    if (previousSectionNode != null && previousSectionNode.HasPropertyOrSection("Enabled"))
                    {
                        AddChangedProperty(previousPmObject + ".Enabled");
                    }
                    // Update the new PM object's state
                    if (sectionNode != null && sectionNode.HasPropertyOrSection("Enabled"))
                    {
                        AddChangedProperty(pmObject + ".Enabled");
                    }

                    // Update append because the default might have changed
                    if (previousSectionNode != null && previousSectionNode.HasPropertyOrSection("Append"))
                    {
                        AddChangedProperty(previousPmObject + ".Append");
                    }
                    if (sectionNode != null && sectionNode.HasPropertyOrSection("Append"))
                    {
                        AddChangedProperty(pmObject + ".Append");
                    }
                    // Update path because the default might have changed
                    if (previousSectionNode != null && previousSectionNode.HasPropertyOrSection("Path"))
                    {
                        AddChangedProperty(previousPmObject + ".Path");
                    }
                    if (sectionNode != null && sectionNode.HasPropertyOrSection("Path"))
                    {
                        AddChangedProperty(pmObject + ".Path");
                    }
                }
            }
            else if(propertyName == "FilePath")
            {
                if (sectionNode != null && sectionNode.HasPropertyOrSection("Path"))
                {
                    AddChangedProperty(pmObject + ".Path");
                }
            }
            else if (propertyName == "Enabled")
            {
                if (sectionNode != null && sectionNode.HasPropertyOrSection("Enabled"))
                {
                    AddChangedProperty(pmObject + ".Enabled");
                }
            }
        }

        private void GetReportPmObjectAndSectionNode(string reportType, out string pmObject, out StyleNode sectionNode)
        {
            Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration.ConfigurationSupplementaryFile reportDef = _style.ConfigConnection.SupplementaryReportFiles[reportType];
            // A file type without a definition gives a null section path.
            pmObject = (reportDef == null) ? null : reportDef.PMObject;
            // No section node when there is no section path or when it points back to the report
            // collection itself, so report edits never mark the collection as changed.
            sectionNode = (pmObject == null || pmObject == "Supplementary.ReportFiles") ? null : GetStyleNode(pmObject);
        }

        /// <summary>
        /// Unlike the modify path, this resolves the PM object inline. As there, a type with no
        /// definition, or a PM object that is no node, marks nothing.
        /// </summary>
        private void UpdateReportShadowPropertiesForAdd(int index)
        {
            StyleCollectionNode reportNode = (StyleCollectionNode)GetStyleNode("Supplementary.ReportFiles");
            // Same dynamic access as the modify path; FileType is read from the element at the
            // added index.
            dynamic node = reportNode[index];
            if (node == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(node.FileType))
            {
                return;
            }

            // Update shadow properties of the PM object
            string pmObject = _style.ConfigConnection.SupplementaryReportFiles[node.FileType]?.PMObject;
            if (pmObject == null || pmObject == "Supplementary.ReportFiles")
            {
                return;
            }

            // Update the PM's object state
            StyleNode sectionNode = GetStyleNode(pmObject);
            if (sectionNode == null)
            {
                return;
            }
            // A newly added entry marks every shadow property its section has, because the
            // section's state and defaults may all depend on the new entry.
            if (sectionNode.HasPropertyOrSection("Enabled"))
            {
                AddChangedProperty(pmObject + ".Enabled");
            }
            // Update append because the default might have changed
            if (sectionNode.HasPropertyOrSection("Append"))
            {
                AddChangedProperty(pmObject + ".Append");
            }
            // Update path because the default might have changed
            if (sectionNode.HasPropertyOrSection("Path"))
            {
                AddChangedProperty(pmObject + ".Path");
            }
        }
        #endregion
        /// <summary>
        /// Static so the table outlives any one model; ConditionalWeakTable drops an entry once its
        /// key model is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<StyleModel, StyleObserver> _styleObservers = new ConditionalWeakTable<StyleModel, StyleObserver>();

        private class StyleObserver
        {
            private readonly Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.Style _style;
            /// <summary>
            /// Weak so that the style's event subscriptions do not keep the model alive; every
            /// handler checks Target before use.
            /// </summary>
            private readonly WeakReference _styleModelRef;
            public StyleObserver(Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling.Style style, StyleModel styleModel)
            {
                _style = style;
                _styleModelRef = new WeakReference(styleModel);

                // Subscribes seven handlers; Detach removes the same seven, so any handler added
                // here must also be removed there.
                style.SetPropertyEvent += StyleSetPropertyEvent;
                style.AddMemberEvent += StyleAddMemberEvent;
                style.RemoveMemberEvent += StyleRemoveMemberEvent;
                style.MoveMemberEvent += StyleMoveMemberEvent;
                style.SetMemberPropertyEvent += StyleSetMemberPropertyEvent;
                style.StyleStateChangedEvent += StyleStyleStateChangedEvent;
                style.StyleVersionMigrationEvent += StyleStyleVersionMigrationEvent;
            }

            public void Detach()
            {
                _style.SetPropertyEvent -= StyleSetPropertyEvent;
                _style.AddMemberEvent -= StyleAddMemberEvent;
                _style.RemoveMemberEvent -= StyleRemoveMemberEvent;
                _style.MoveMemberEvent -= StyleMoveMemberEvent;
                _style.SetMemberPropertyEvent -= StyleSetMemberPropertyEvent;
                _style.StyleStateChangedEvent -= StyleStyleStateChangedEvent;
                _style.StyleVersionMigrationEvent -= StyleStyleVersionMigrationEvent;
            }

            void StyleSetPropertyEvent(object sender, ProjectManagerSetPropertyEventArgs e)
            {
                // Target is null after the model has been collected; the event is then ignored.
                StyleModel model = (StyleModel)_styleModelRef.Target;
                if(model == null)
                {
                    return;
                }
                // Listeners run before the path is recorded, so a listener that reads
                // ChangedProperties during this event does not yet see this path.
                model.RaiseStylePropertyChanged(e.StyleConfigurationElement.FullPath);
                model.AddChangedProperty(e.StyleConfigurationElement.FullPath);
            }

            void StyleAddMemberEvent(object sender, ProjectManagerAddMemberEventArgs e)
            {
                StyleModel model = (StyleModel)_styleModelRef.Target;
                if(model == null)
                {
                    return;
                }
                model.RaiseStyleCollectionChangedAdd(e.StyleConfigurationElement.FullPath, e.Index);
                model.AddChangedProperty(e.StyleConfigurationElement.FullPath);

                // Drops the last segment of the element path, so "A.B.C" gives "A.B". The path
                // needs at least one dot, otherwise Substring throws.
                string collectionPath = e.StyleConfigurationElement.FullPath.Substring(0, e.StyleConfigurationElement.FullPath.LastIndexOf('.'));
                if (collectionPath == "Supplementary.ReportFiles")
                {
                    // Runs after the add notification, so shadow properties are marked only after
                    // listeners have seen the new member.
                    model.UpdateReportShadowPropertiesForAdd(e.Index);
                }
            }

            void StyleRemoveMemberEvent(object sender, ProjectManagerRemoveMemberEventArgs e)
            {
                StyleModel model = (StyleModel)_styleModelRef.Target;
                if(model == null)
                {
                    return;
                }
                model.RaiseStyleCollectionChangedRemove(e.StyleConfigurationElement.FullPath, e.Index);
                // Records the element's path, not an indexed path, so repeated removals from one
                // collection add only one entry.
                model.AddChangedProperty(e.StyleConfigurationElement.FullPath);
            }

            void StyleMoveMemberEvent(object sender, ProjectManagerMoveMemberEventArgs e)
            {
                StyleModel model = (StyleModel)_styleModelRef.Target;
                if(model == null)
                {
                    return;
                }
                model.RaiseStyleCollectionChangedMove(e.StyleConfigurationElement.FullPath, e.Index, e.DestIndex);
                model.AddChangedProperty(e.StyleConfigurationElement.FullPath);
            }

            void StyleSetMemberPropertyEvent(object sender, ProjectManagerSetMemberPropertyEventArgs e)
            {
                StyleModel model = (StyleModel)_styleModelRef.Target;
                if(model == null)
                {
                    return;
                }
                string collectionPath = e.StyleConfigurationElement.FullPath.Substring(0, e.StyleConfigurationElement.FullPath.LastIndexOf('.'));
                // Builds an indexed path in the form GetStyleNode parses: collection
                // "Supplementary.ReportFiles", index 2 and property "FilePath" give
                // "Supplementary.ReportFiles[2].FilePath".
                string memberPath = collectionPath + "[" + e.Index.ToString() + "]." + e.PropertyName;
                model.RaiseStyleCollectionMemberChanged(memberPath);
                // The change set gets the element's raw full path, while listeners get the indexed
                // member path.
                model.AddChangedProperty(e.StyleConfigurationElement.FullPath);

                if (collectionPath == "Supplementary.ReportFiles")
                {
                    // The previous value is passed along so that a FileType change can also mark
                    // the section the entry pointed to before the edit.
                    model.UpdateReportShadowPropertiesForModify(e.Index, e.PropertyName, e.PreviousValue);
                }
            }

            void StyleStyleStateChangedEvent(object sender, EventArgs e)
            {
                StyleModel model = (StyleModel)_styleModelRef.Target;
                if(model != null)
                {
                    // Forwards the style's state change without data; listeners read
                    // ShouldWriteStyle or CanWriteStyle themselves.
                    model.RaiseStyleStateChanged();
                }
            }

            void StyleStyleVersionMigrationEvent(object sender, ProjectManagerNet.StyleHandling.StyleVersionMigrationEventArgs e)
            {
                StyleModel model = (StyleModel)_styleModelRef.Target;
                if (model != null)
                {
                    // Set only here and never reset, so it stays true for the life of the model
                    // once any migration event has fired.
                    model.StyleWasMigrated = true;
                }
            }
        }
    }
}
