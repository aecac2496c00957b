/*
 * Exposes one configured report in a style model as change-notifying properties for binding. The
 * report has two parts: its entry in the shared Supplementary.ReportFiles collection, which holds
 * the enabled flag, append or overwrite mode and the file path, and its own settings node, which
 * holds titles, headers and columns. The constructor finds both parts and subscribes through weak
 * event managers to the style model's property changes and to the relevant collections.
 * ReceiveWeakEvent then routes each notification by its path: file-entry changes may adopt or drop
 * the tracked entry, settings changes re-raise the matching property, and Start, Group or
 * collection changes refresh the sorted columns. A neutral report, whose settings collection sits
 * at Supplementary.NeutralFile, handles column sorting, widths and selection per group through
 * NeutralReportGroups, keyed by each column's Group value; other reports use one
 * ReportAttributeLocator.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    /// <summary>
    /// Implementing IWeakEventListener lets the WPF weak event managers deliver events without the
    /// sources holding a strong reference to this object, so it can be collected and its finalizer
    /// can run.
    /// </summary>
    public class ReportDefinition : INotifyPropertyChanged, IWeakEventListener
    {
        #region Public Properties
        /// <summary>
        /// Null unless the report is neutral; it is set only by PopulateReportGroups during
        /// construction.
        /// </summary>
        public NeutralReportGroups ReportGroups
        {
            get
            {
                return _reportGroups;
            }
        }
        #endregion Public Properties

        #region Internal Properties and Methods
        /// <summary>
        /// The order of steps matters: _configurationReportDefinition must be assigned before
        /// IsOurs runs inside FirstOrDefault, and _reportSettingsNode must be set before HasColumns
        /// and PopulateReportGroups read it.
        /// </summary>
        public ReportDefinition(IStyleModel styleModel, ConfigurationReportDefinition configurationReportDefinition)
        {
            _styleModel = styleModel;
            _configurationReportDefinition = configurationReportDefinition;

            // All reports share the file-entry collection. IsOurs picks the first entry whose
            // FileType equals this report's append or overwrite type, or yields null if no such
            // entry exists yet.
            _supplementaryReportFilesCollectionNode = (StyleCollectionNode)styleModel[SUPPLEMENTARY_REPORTFILES];
            SupplementaryReportFilesNode = _supplementaryReportFilesCollectionNode.FirstOrDefault(x => IsOurs(x));
            // The settings node is found by the configuration's PMObject path. Whether it is a
            // plain node or a collection decides HasColumns and IsNeutralReport.
            _reportSettingsNode = (StyleNode)styleModel[_configurationReportDefinition.PMObject];

            CollectionChangedEventManager.AddListener(_supplementaryReportFilesCollectionNode, this);

            if (SupplementaryReportFilesNode != null)
            {
                FilePathProperty = SupplementaryReportFilesNode.GetProperty(FILEPATH);
            }

            // Only column reports listen to their settings collection, so that adding or removing
            // a column reaches RaiseDataChanged.
            if (HasColumns)
            {
                CollectionChangedEventManager.AddListener((StyleCollectionNode)_reportSettingsNode, this);
            }

            StylePropertyChangedWeakEventManager.AddListener(_styleModel, this);
            // Runs last because it reads _reportSettingsNode and the Group member descriptor of
            // that collection.
            PopulateReportGroups();
        }

        /// <summary>
        /// Collects the distinct, non-empty Group values in first-seen order, comparing
        /// case-sensitively. For example, columns grouped "A", "", "B", "A" give ["A", "B"]. A
        /// non-neutral report gives an empty list.
        /// </summary>
        private IList<string> GetGroupNames()
        {
            //Look for existing groups
            IList<string> namesOfGroups = new List<string>();
            if (IsNeutralReport)
            {
                foreach (StyleNode node in (StyleCollectionNode)_reportSettingsNode)
                {
                    string group = node[GROUP].ToString();
                    if (!string.IsNullOrEmpty(group) && !namesOfGroups.Contains(group))
                    {
                        namesOfGroups.Add(group);
                    }
                }
            }

            return namesOfGroups;
        }

        /// <summary>
        /// Reads the valid values declared on the Group member descriptor of the settings
        /// collection, keeping the descriptor's order.
        /// </summary>
        private string[] GetAvailableGroupNames()
        {
            //Look for available group names
            var groupNames = new List<string>();
            var validValues = ((StringStylePropertyDescriptor)ReportSettingsCollectionNode.GetMemberPropertyDescriptor(GROUP)).ValidValues;
            foreach (var validValue in validValues)
            {
                groupNames.Add(validValue.Value.ToString());
            }

            return groupNames.ToArray();

        }

        /// <summary>
        /// Always adds the first valid group name if it is missing, so there is at least one group.
        /// For example, a neutral report with no columns gets a list holding only that first name.
        /// The settings node is passed by ref, which lets NeutralReportGroups assign this object's
        /// field; for the same reason the field cannot be readonly.
        /// </summary>
        private void PopulateReportGroups()
        {
            if (IsNeutralReport)
            {
                var namesOfGroups = GetGroupNames();
                var availableGroupNames = GetAvailableGroupNames();

                if (!namesOfGroups.Contains(availableGroupNames[0]))
                {
                    namesOfGroups.Add(availableGroupNames[0]);
                }

                _reportGroups = new NeutralReportGroups(ref _reportSettingsNode, namesOfGroups, availableGroupNames);
            }
        }
       #endregion

        #region Destructor
        /// <summary>
        /// Because the managers hold this object only weakly, the finalizer can run once it is
        /// unreachable. It then detaches from the style model and from the shared file-entry
        /// collection.
        /// </summary>
        ~ReportDefinition()
        {
            if (_styleModel != null)
            {
                StylePropertyChangedWeakEventManager.RemoveListener(_styleModel, this);
            }

            if (_supplementaryReportFilesCollectionNode != null)
            {
                CollectionChangedEventManager.RemoveListener(_supplementaryReportFilesCollectionNode, this);
            }
        }
        #endregion Destructor

        #region Internal Methods
        /// <summary>
        /// For a neutral report, calls ClearSortedColumns on the selected group and then returns
        /// only that group's columns. Otherwise it returns all columns ordered by Start. ToList
        /// makes a snapshot, so callers can keep using it while nodes are removed.
        /// </summary>
        internal IList<StyleNode> GetSortedList()
        {
            if (this.IsNeutralReport)
            {
                this.ReportGroups.SelectedGroup.ClearSortedColumns();
                return this.ReportGroups.SelectedGroup.SortedColumns.ToList();
            }
            else
            {
                return this.SortedColumns.ToList();
            }
        }

        /// <summary>
        /// Reads the named group rather than the selected one; an unknown name gives an empty list.
        /// A non-neutral report ignores groupName.
        /// </summary>
        private IList<StyleNode> GetSortedList(string groupName)
        {
            if (this.IsNeutralReport)
            {
                var neutralReportGroup = this.ReportGroups.GroupByName(groupName);
                if (neutralReportGroup != null)
                {
                    return neutralReportGroup.SortedColumns.ToList();
                }
                else
                {
                    return new List<StyleNode>();
                }
            }
            else
            {
                return GetSortedList();
            }
        }

       /// <summary>
       /// Created on first access and handed a GetSortedList overload as a delegate, so it fetches
       /// the current columns each time it needs them.
       /// </summary>
       public ReportAttributeLocator AttributeLocator
        {
            get
            {
                if (_attributeLocator == null)
                {
                    _attributeLocator = new ReportAttributeLocator(GetSortedList);
                }

                return _attributeLocator;
            }
        }
        #endregion Internal Methods

        #region Public Properties
        public string Name
        {
            get
            {
                return _configurationReportDefinition.Name;
            }
        }

        public string DisplayName
        {
            get
            {
                return _configurationReportDefinition.DisplayName;
            }
        }

        /// <summary>
        /// False whenever no file entry is tracked.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return SupplementaryReportFilesNode != null && (bool)SupplementaryReportFilesNode[ENABLED];
            }
            // Enabling with no entry creates one in the shared collection. Its FileType is the
            // overwrite type, or the append type when the overwrite type is null, so a new entry
            // starts in overwrite mode if both are configured. Disabling with no entry changes
            // nothing and raises nothing.
            set
            {
                if (SupplementaryReportFilesNode == null)
                {
                    if (value)
                    {
                        int index = _supplementaryReportFilesCollectionNode.Add();
                        // Going through the property setter also sets FilePathProperty and raises
                        // IsEnabled and Append.
                        SupplementaryReportFilesNode = _supplementaryReportFilesCollectionNode[index];
                        SupplementaryReportFilesNode[FILETYPE] = _configurationReportDefinition.OverwriteReportType == null ? _configurationReportDefinition.AppendReportType : _configurationReportDefinition.OverwriteReportType;
                    }
                }

                if (SupplementaryReportFilesNode != null)
                {
                    SupplementaryReportFilesNode[ENABLED] = value;
                    RaisePropertyChanged(() => IsEnabled);
                    RaisePropertyChanged(() => Append);
                }
            }
        }

        public StyleProperty FilePathProperty
        {
            get
            {
                return _filePathProperty;
            }
            set
            {
                if (_filePathProperty != value)
                {
                    _filePathProperty = value;
                    RaisePropertyChanged(() => FilePathProperty);
                }
            }
        }

        /// <summary>
        /// Null when no entry is tracked.
        /// </summary>
        public string FileType
        {
            get
            {
                if (SupplementaryReportFilesNode != null)
                {
                    return SupplementaryReportFilesNode[FILETYPE].ToString();
                }
                return null;
            }
        }

        /// <summary>
        /// For the neutral report file type, the append flag is not read from the entry. It lives
        /// in a separate property section, found through the configuration entry whose FlsName is
        /// NEUTRAL-REPORT-FILE; First throws if that entry is absent.
        /// </summary>
        public bool Append
        {
            get
            {
                if (SupplementaryReportFilesNode != null && SupplementaryReportFilesNode[FILETYPE].ToString().Equals(NEUTRAL_REPORT_FILE, StringComparison.OrdinalIgnoreCase))
                {
                    string neutralFileConfigSection = _styleModel.ProjectManagerStyle.ConfigConnection.SupplementaryReportFiles.First(x => x.FlsName.Equals(NEUTRAL_REPORT_FILE, StringComparison.OrdinalIgnoreCase)).PMObject;
                    var neutralFileSection = _styleModel.ProjectManagerStyle.OpenPropertySection(neutralFileConfigSection);

                    return (bool)neutralFileSection[APPEND];
                }

                // For other types, Append is true when the entry's FileType equals
                // AppendReportType, ignoring case. For example, an append type "X-APPEND" and a
                // FileType "x-append" give true.
                return SupplementaryReportFilesNode != null && SupplementaryReportFilesNode[FILETYPE].ToString().Equals(_configurationReportDefinition.AppendReportType, StringComparison.OrdinalIgnoreCase);
            }
            // Outside the neutral case, the mode is switched by rewriting FileType to the append
            // or the overwrite type. If the configured type is null or empty, FileType stays as it
            // is, but Append is still raised.
            set
            {
                if (SupplementaryReportFilesNode != null)
                {
                    if (SupplementaryReportFilesNode[FILETYPE].ToString().Equals(NEUTRAL_REPORT_FILE, StringComparison.OrdinalIgnoreCase))
                    {
                        string neutralFileConfigSection = _styleModel.ProjectManagerStyle.ConfigConnection.SupplementaryReportFiles.First(x => x.FlsName.Equals(NEUTRAL_REPORT_FILE, StringComparison.OrdinalIgnoreCase)).PMObject;
                        var neutralFileSection = _styleModel.ProjectManagerStyle.OpenPropertySection(neutralFileConfigSection);
                        neutralFileSection[APPEND] = value;
                    }
                    else if (value)
                    {
                        string fileType = _configurationReportDefinition.AppendReportType;
                        if (!string.IsNullOrEmpty(fileType))
                        {
                            SupplementaryReportFilesNode[FILETYPE] = fileType;
                        }
                    }
                    else
                    {
                        string fileType = _configurationReportDefinition.OverwriteReportType;
                        if (!string.IsNullOrEmpty(fileType))
                        {
                            SupplementaryReportFilesNode[FILETYPE] = fileType;
                        }
                    }

                    RaisePropertyChanged(() => Append);
                }
            }
        }

        /// <summary>
        /// Requires a collection, but excludes a report whose PMObject points at the shared
        /// file-entry collection itself.
        /// </summary>
        public bool HasColumns
        {
            get
            {
                return (_reportSettingsNode is StyleCollectionNode && !_reportSettingsNode.Path.Equals(SUPPLEMENTARY_REPORTFILES, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Implies HasColumns, because the NeutralFile path always differs from the ReportFiles
        /// path.
        /// </summary>
        public bool IsNeutralReport
        {
            get
            {
                return (_reportSettingsNode is StyleCollectionNode && (_reportSettingsNode.Path.Equals(SUPPLEMENTARY_NEUTRALFILE, StringComparison.OrdinalIgnoreCase)));
            }
        }


        /// <summary>
        /// The query is deferred, so every enumeration re-reads the collection. It orders by the
        /// raw Start value with the default comparer.
        /// </summary>
        public IEnumerable<StyleNode> SortedColumns
        {
            get
            {
                if (HasColumns)
                {
                    return ((StyleCollectionNode)_reportSettingsNode).OrderBy(x => x[START]);
                }
                return new List<StyleNode>();
            }
        }

        public bool HasShowTitles
        {
            get
            {
                return _reportSettingsNode.HasPropertyOrSection(SHOW_TITLES);
            }
        }

        /// <summary>
        /// When the settings node has no ShowTitles member, the value falls back to whether a
        /// TitleText member exists. The setter then does nothing and raises nothing.
        /// </summary>
        public bool ShowTitles
        {
            get
            {
                if (!HasShowTitles)
                {
                    return HasTitleText;
                }
                return (bool)_reportSettingsNode[SHOW_TITLES];
            }
            set
            {
                if (HasShowTitles)
                {
                    _reportSettingsNode[SHOW_TITLES] = value;
                    RaisePropertyChanged(() => ShowTitles);
                }
            }
        }

        public bool HasTitleText
        {
            get
            {
                return _reportSettingsNode.HasPropertyOrSection(TITLE_TEXT);
            }
        }

        /// <summary>
        /// Empty string when the member is absent; the setter is likewise a no-op in that case.
        /// </summary>
        public string TitleText
        {
            get
            {
                if (!HasTitleText)
                {
                    return string.Empty;
                }
                return _reportSettingsNode[TITLE_TEXT].ToString();
            }
            set
            {
                if (HasTitleText)
                {
                    _reportSettingsNode[TITLE_TEXT] = value;
                    RaisePropertyChanged(() => TitleText);
                }
            }
        }

        public bool HasShowHeaders
        {
            get
            {
                return _reportSettingsNode.HasPropertyOrSection(SHOW_HEADERS);
            }
        }

        /// <summary>
        /// Same pattern as ShowTitles: without a ShowHeaders member, the value falls back to
        /// whether HeaderLines exists, and the setter is ignored.
        /// </summary>
        public bool ShowHeaders
        {
            get
            {
                if (!HasShowHeaders)
                {
                    return HasHeaderLines;
                }
                return (bool)_reportSettingsNode[SHOW_HEADERS];
            }
            set
            {
                if (HasShowHeaders)
                {
                    _reportSettingsNode[SHOW_HEADERS] = value;
                    RaisePropertyChanged(() => ShowHeaders);
                }
            }
        }

        public bool HasHeaderLines
        {
            get
            {
                return _reportSettingsNode.HasPropertyOrSection(HEADER_LINES);
            }
        }

        public string HeaderLines
        {
            get
            {
                if (!HasHeaderLines)
                {
                    return string.Empty;
                }
                return _reportSettingsNode[HEADER_LINES].ToString();
            }
            set
            {
                if (HasHeaderLines)
                {
                    _reportSettingsNode[HEADER_LINES] = value;
                    RaisePropertyChanged(() => HeaderLines);
                }
            }
        }

        /// <summary>
        /// Maps a column's attribute name through the style's attribute map. A null or empty result
        /// falls back to the name passed in, so unmapped names compare as themselves.
        /// </summary>
        private string GetIsogenAttribute(string attribute)
        {
            string isogenAttribute = _styleModel.ProjectManagerStyle.AttributeMap.GetIsogenAttribute(attribute);

            if (string.IsNullOrEmpty(isogenAttribute))
            {
                return attribute;
            }

            return isogenAttribute;
        }

        /// <summary>
        /// Compares the mapped name of each column with reportedAttribute.Id, ignoring case. It
        /// searches every column regardless of group and assumes the settings node is a collection.
        /// </summary>
        public bool HasColumn(ReportedAttribute reportedAttribute)
        {
            return ((StyleCollectionNode)_reportSettingsNode).FirstOrDefault(x => GetIsogenAttribute(x[ATTRIBUTE_NAME].ToString()).Equals(reportedAttribute.Id, StringComparison.OrdinalIgnoreCase)) != null;
        }

        /// <summary>
        /// Deferred filter: the configuration's validations are re-checked against AttributesSource
        /// each time this is enumerated.
        /// </summary>
        public IEnumerable<ConfigurationAttMapValidation> AttMapValidations
        {
            get
            {
                return _styleModel.ProjectManagerStyle.ConfigConnection.AttMapValidations.Where(x => x.ContainsSource(_configurationReportDefinition.AttributesSource));
            }
        }

        public StyleNode ReportSettingsNode
        {
            get
            {
                return _reportSettingsNode;
            }
        }

        /// <summary>
        /// Null when the report has no settings collection.
        /// </summary>
        public StyleCollectionNode ReportSettingsCollectionNode
        {
            get
            {
                return _reportSettingsNode as StyleCollectionNode;
            }
        }

        /// <summary>
        /// This is the one place where the tracked entry changes. It keeps FilePathProperty in step
        /// and raises IsEnabled and Append; assigning the same node does nothing.
        /// </summary>
        private StyleNode SupplementaryReportFilesNode
        {
            get
            {
                return _supplementaryReportFilesNode;
            }
            set
            {
                if (_supplementaryReportFilesNode != value)
                {
                    _supplementaryReportFilesNode = value;

                    if (_supplementaryReportFilesNode == null)
                    {
                        FilePathProperty = null;
                    }
                    else
                    {
                        FilePathProperty = _supplementaryReportFilesNode.GetProperty(FILEPATH);
                    }

                    RaisePropertyChanged(() => IsEnabled);
                    RaisePropertyChanged(() => Append);
                }
            }
        }
        #endregion Public Properties

        #region Private Methods
        /// <summary>
        /// Matches either configured type, ignoring case. A null configured type never matches,
        /// because Equals(null) returns false.
        /// </summary>
        private bool IsOurs(StyleNode styleNode)
        {
            return styleNode[FILETYPE].ToString().Equals(_configurationReportDefinition.AppendReportType, StringComparison.OrdinalIgnoreCase) ||
                   styleNode[FILETYPE].ToString().Equals(_configurationReportDefinition.OverwriteReportType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A neutral report uses the locator of the node's own group, not the selected group.
        /// </summary>
        public int GetWidth(StyleNode node)
        {
            int width = 10; 

            if(this.IsNeutralReport)
            {
                string groupName = node[ReportDefinition.GROUP].ToString();
                var neutralReportAttributeLocator = this.ReportGroups.GetAttributeLocator(groupName);
                width = neutralReportAttributeLocator.GetWidth(node);
            }
            else
            {
                width = this.AttributeLocator.GetWidth(node);
            }
         
            return width;
        }

        /// <summary>
        /// The AttributeLocator property is read first, so the default locator is created even for
        /// a neutral report. A group locator may be null, hence the guard.
        /// </summary>
        public void SetWidth(StyleNode node, int value)
        {
            ReportAttributeLocator attributeLocator = this.AttributeLocator;
            string groupName = null;

            if (this.IsNeutralReport)
            {
                groupName = node[ReportDefinition.GROUP].ToString();
                attributeLocator = this.ReportGroups.GetAttributeLocator(groupName);
            }

            if (attributeLocator != null)
            {
                attributeLocator.SetWidth(node, value);
            }                     

            // After a width change, the node's group is selected, its data is refreshed, and the
            // node is reselected so the view stays on it.
            if (this.IsNeutralReport && !string.IsNullOrEmpty(groupName))
            {
                this.ReportGroups.SelectGroup(groupName);
                this.ReportGroups.SelectedGroup.DataChanged(true, true);
                this.ReportGroups.SelectedReportItem = node;
            }
        }

        /// <summary>
        /// A neutral report returns the selected group's locator; others return the single lazily
        /// created one.
        /// </summary>
        public ReportAttributeLocator GetAttributeLocator()
        {
            if (IsNeutralReport)
            {
                return this.ReportGroups.SelectedGroup.AttributeLocator;
            }

            return AttributeLocator;
        }

        /// <summary>
        /// A column matches if its raw name equals name exactly or its mapped name equals name
        /// ignoring case. A neutral report only searches the selected group. The first match in
        /// collection order wins.
        /// </summary>
        internal StyleNode GetNodeToRemove(string name)
        {
            if (this.IsNeutralReport)
            {
                return this.ReportSettingsCollectionNode.FirstOrDefault(x => 
                        (x[ATTRIBUTE_NAME].ToString() == name ||
                        GetIsogenAttribute(x[ATTRIBUTE_NAME].ToString()).Equals(name, StringComparison.OrdinalIgnoreCase)) && 
                        x[GROUP].ToString() == this.ReportGroups.SelectedGroup.GroupName);
            }

            return this.ReportSettingsCollectionNode.FirstOrDefault(x =>
                        x[ATTRIBUTE_NAME].ToString() == name ||
                        GetIsogenAttribute(x[ATTRIBUTE_NAME].ToString()).Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gives the index to select once the node is gone. For example, in a list of 4, removing
        /// index 1 gives 1, which is the node that shifts into its place; removing index 3 gives 2.
        /// Removing the only node, or a node not in the list, gives -1.
        /// </summary>
        private static int GetNextNodeIndexToSelect(IList<StyleNode> sortedList, StyleNode nodeToRemove)
        {
            int indexToSelect = -1;
            int indexToRemove = sortedList.IndexOf(nodeToRemove);

            if (indexToRemove >= 0 && indexToRemove < sortedList.Count)
            {
                if (indexToRemove < sortedList.Count - 1)
                {
                    indexToSelect = indexToRemove; //Forward selection
                }
                else
                {
                    indexToSelect = indexToRemove - 1; //Back selection
                }
            }
            return indexToSelect;
        }

        /// <summary>
        /// Clamps the index into the list after removal. For example, -1 with 3 nodes left becomes
        /// 0. An empty list gives Min(0, -1) = -1, so the result is null.
        /// </summary>
        private StyleNode GetNodeToSelect(string groupName, int index)
        {
            StyleNode nodeToSelect = null;
            IList<StyleNode> sortedList = GetSortedList(groupName);
            index = Math.Max(index, 0);
            index = Math.Min(index, sortedList.Count - 1);

            if (index > -1 && index < sortedList.Count)
            {
                nodeToSelect = sortedList[index];
            }

            return nodeToSelect;
        }

        /// <summary>
        /// For a neutral report the new selection is applied to ReportGroups, and the method
        /// returns null. For other reports the node to select is returned to the caller.
        /// </summary>
        public StyleNode RemoveColumn(string name)
        {
            StyleNode nodeToSelect = null;
            //Find the IStyleNode to remove
            StyleNode nodeToRemove = GetNodeToRemove(name);

            if (nodeToRemove != null)
            {
                //The sorted list is needed to relocate the attributes and maintain it locked.
                IList<StyleNode> sortedList = GetSortedList();

                //Make sure the StyleNode belongs to the report and is in the sorted list
                if (sortedList.Contains(nodeToRemove))
                {
                    // Stays empty for a non-neutral report, whose GetSortedList(groupName) ignores
                    // the name.
                    string groupName = string.Empty;

                    if (this.IsNeutralReport)
                    {
                        groupName = nodeToRemove[GROUP].ToString();
                    }

                    //Identify the next node to select
                    int indexToSelect = GetNextNodeIndexToSelect(sortedList, nodeToRemove);

                    //Get the class responsible for changing the Attributes to locked
                    ReportAttributeLocator attributeLocator = this.GetAttributeLocator();

                    try
                    {
                        if (attributeLocator != null)
                        {
                            // Relocation uses the list from before the removal, so the locator
                            // still sees the node being removed and its neighbours.
                            attributeLocator.RelocateAfterNode(sortedList, nodeToRemove);
                        }

                        //Remove the node from the report/profile
                        ReportSettingsCollectionNode.Remove(nodeToRemove);
                    }
                    finally
                    {
                        if (this.IsNeutralReport)
                        {
                            this.ReportGroups.UpdateSelectedGroup();
                            this.ReportGroups.SelectedGroup.DataChanged(true, true);
                            this.ReportGroups.SelectedReportItem = this.GetNodeToSelect(groupName, indexToSelect);

                            // When the group has no columns left, the group itself is selected
                            // instead of an item.
                            if (this.ReportGroups.SelectedReportItem == null)
                            {
                                this.ReportGroups.SelectGroup(groupName);
                            }
                        }
                        else
                        {
                            nodeToSelect = this.GetNodeToSelect(groupName, indexToSelect);
                        }
                    }
                }
            }

            return nodeToSelect;
        }
        #endregion Private Methods

        #region INotifyPropertyChanged Interface
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes the name from a lambda, so the compiler checks the property name. The name is
        /// resolved, and a non-member expression throws, only when there are subscribers.
        /// </summary>
        private void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
        {
            if (PropertyChanged != null)
            {
                var memberExpression = propertyExpression.Body as System.Linq.Expressions.MemberExpression;
                if (memberExpression != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
                }
                else
                {
                    throw new ArgumentException("propertyExpression should represent access to a member");
                }
            }
        }
        #endregion INotifyPropertyChanged Interface

        #region IWeakEventListener Interface
        /// <summary>
        /// Takes the segment after the last dot, e.g. "Some.Path.ShowTitles" gives "ShowTitles".
        /// Paths with '[' come from indexed members and map only Enabled and FileType, ignoring
        /// case. The switch below compares case-sensitively.
        /// </summary>
        private void OnReportDefinitionChanged(string propertyPath)
        {
            string property = propertyPath.Substring(propertyPath.LastIndexOf(".") + 1);

            if(propertyPath.Contains('['))
            {
                if(property.Equals(ENABLED, StringComparison.OrdinalIgnoreCase))
                {
                    RaisePropertyChanged(() => this.IsEnabled);
                }
                else if (property.Equals(FILETYPE, StringComparison.OrdinalIgnoreCase))
                {
                    RaisePropertyChanged(() => this.FileType);
                }
            }
            else
            {
                switch (property)
                {
                    case SHOW_TITLES:
                        RaisePropertyChanged(() => ShowTitles);
                        break;
                    case SHOW_HEADERS:
                        RaisePropertyChanged(() => ShowHeaders);
                        break;
                    case TITLE_TEXT:
                        RaisePropertyChanged(() => TitleText);
                        break;
                    case HEADER_LINES:
                        RaisePropertyChanged(() => HeaderLines);
                        break;
                    default:
                        break;
                }
            }          
        }

        /// <summary>
        /// An Enabled or FilePath change on a matching entry adopts that entry when none is
        /// tracked. A FileType change first drops the tracked entry if it no longer matches;
        /// otherwise a matching changed node replaces the tracked one.
        /// </summary>
        private void OnSupplementaryReportFilesChanged(string propertyName, StyleNode changedNode)
        {
            switch (propertyName)
            {
                case ENABLED:
                    if (IsOurs(changedNode))
                    {
                        if (SupplementaryReportFilesNode == null)
                        {
                            SupplementaryReportFilesNode = changedNode;
                        }
                        else
                        {
                            RaisePropertyChanged(() => IsEnabled);
                        }
                    }
                    break;
                case FILEPATH:
                    if (IsOurs(changedNode) && SupplementaryReportFilesNode == null)
                    {
                        SupplementaryReportFilesNode = changedNode;
                    }
                    break;
                case FILETYPE:
                    if (SupplementaryReportFilesNode != null && !IsOurs(SupplementaryReportFilesNode))
                    {
                        SupplementaryReportFilesNode = null;
                        RaisePropertyChanged(() => this.FileType);
                    }
                    else if (IsOurs(changedNode))
                    {
                        SupplementaryReportFilesNode = changedNode;
                        RaisePropertyChanged(() => this.FileType);
                        RaisePropertyChanged(() => Append);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// For a name such as "Supplementary.ReportFiles[2].Enabled", the text after "]." gives
        /// "Enabled", and the text up to ']' gives the node path "Supplementary.ReportFiles[2]".
        /// Names without ']' are ignored.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(StylePropertyChangedWeakEventManager))
            {
                PropertyChangedEventArgs propertyChangedArgs = (PropertyChangedEventArgs)e;

                if (propertyChangedArgs.PropertyName.StartsWith(SUPPLEMENTARY_REPORTFILES, StringComparison.OrdinalIgnoreCase))
                {
                    if (propertyChangedArgs.PropertyName.Contains("]"))
                    {
                        OnSupplementaryReportFilesChanged(propertyChangedArgs.PropertyName.Substring(propertyChangedArgs.PropertyName.IndexOf("].") + 2), _styleModel.GetStyleNode(propertyChangedArgs.PropertyName.Substring(0, propertyChangedArgs.PropertyName.IndexOf(']') + 1)));
                    }
                }
                else if (propertyChangedArgs.PropertyName.StartsWith(_reportSettingsNode.Path))
                {
                    this.OnReportDefinitionChanged(propertyChangedArgs.PropertyName);

                    string property = propertyChangedArgs.PropertyName.Substring(propertyChangedArgs.PropertyName.LastIndexOf(".") + 1);
                    // Start and Group changes reorder columns or move them between groups, so the
                    // sorted views are refreshed as well.
                    if (property.Equals(START, StringComparison.OrdinalIgnoreCase) || property.Equals(GROUP, StringComparison.OrdinalIgnoreCase))
                    {
                        RaiseDataChanged();
                    }
                }
            }
            else if (managerType == typeof(CollectionChangedEventManager))
            {
                NotifyCollectionChangedEventArgs collectionChangedArgs = (NotifyCollectionChangedEventArgs)e;

                // Only the first new or old item is inspected. Replace, Move and Reset actions
                // fall through and still return true.
                switch (collectionChangedArgs.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // An added file entry is adopted only if it matches this report and none
                        // is tracked; any other added node is a column.
                        if (((StyleNode)collectionChangedArgs.NewItems[0]).Path.StartsWith(SUPPLEMENTARY_REPORTFILES, StringComparison.OrdinalIgnoreCase))
                        {
                            if (IsOurs((StyleNode)collectionChangedArgs.NewItems[0]) && SupplementaryReportFilesNode == null)
                            {
                                SupplementaryReportFilesNode = (StyleNode)collectionChangedArgs.NewItems[0];
                                RaisePropertyChanged(() => this.FileType);
                            }
                        }
                        else
                        {
                            RaiseDataChanged();
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Losing our file entry makes the report disabled; IsEnabled and Append
                        // are raised by the SupplementaryReportFilesNode setter. The removed node is
                        // a new wrapper, so it is matched with ours by the member it wraps.
                        if (((StyleNode)collectionChangedArgs.OldItems[0]).Path.StartsWith(SUPPLEMENTARY_REPORTFILES, StringComparison.OrdinalIgnoreCase))
                        {
                            if (SupplementaryReportFilesNode != null && SupplementaryReportFilesNode.Section == ((StyleNode)collectionChangedArgs.OldItems[0]).Section)
                            {
                                SupplementaryReportFilesNode = null;
                                RaisePropertyChanged(() => this.FileType);
                            }
                        }
                        else
                        {
                            RaiseDataChanged();
                        }
                        break;
                }
            }
            else
            {
                // Returning false tells the manager that this listener did not handle the event.
                return false;
            }

            return true;
        }

        /// <summary>
        /// A non-neutral report raises SortedColumns for bindings. When groups exist, they are also
        /// told to refresh their sorted columns.
        /// </summary>
        private void RaiseDataChanged()
        {
            if (!IsNeutralReport)
            {
                RaisePropertyChanged(() => SortedColumns);
            }
            if (this._reportGroups != null)
            {
                this._reportGroups.RaiseSortedColumnsDataChanged(false, true);
            }
        }

        #endregion IWeakEventListener Interface

        #region Private Fields
        /// <summary>
        /// These paths and member names serve both as indexer keys and for matching
        /// change-notification paths, so they must equal the names the style model uses.
        /// </summary>
        private const string SUPPLEMENTARY_REPORTFILES = "Supplementary.ReportFiles";
        private const string SUPPLEMENTARY_NEUTRALFILE = "Supplementary.NeutralFile";
        private const string NEUTRAL_REPORT_FILE = "NEUTRAL-REPORT-FILE";
        private const string ENABLED = "Enabled";
        private const string APPEND = "Append";
        private const string FILEPATH = "FilePath";
        private const string FILETYPE = "FileType";
        private const string SHOW_TITLES = "ShowTitles";
        private const string SHOW_HEADERS = "ShowHeaders";
        private const string TITLE_TEXT = "TitleText";
        private const string HEADER_LINES = "HeaderLines";
        private const string ATTRIBUTE_NAME = "AttributeName";
        private const string START = "Start";
        private const string GROUP = "Group";

        private readonly ConfigurationReportDefinition _configurationReportDefinition;
        private readonly IStyleModel _styleModel;
        private readonly StyleCollectionNode _supplementaryReportFilesCollectionNode;

        /// <summary>
        /// Not readonly because PopulateReportGroups passes it by ref outside the constructor.
        /// </summary>
        private StyleNode _reportSettingsNode;
        private StyleNode _supplementaryReportFilesNode;
        private StyleProperty _filePathProperty;
        /// <summary>
        /// Remains null for reports that are not neutral; the methods that read it guard with
        /// IsNeutralReport or a null check.
        /// </summary>
        private NeutralReportGroups _reportGroups;
        /// <summary>
        /// Created lazily by AttributeLocator.
        /// </summary>
        private ReportAttributeLocator _attributeLocator;
        #endregion Private Fields
    }
}
