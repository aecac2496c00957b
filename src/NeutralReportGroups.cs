using System;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models.Properties;


namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{   
    
    ///<summary>
    ///A collection of <see cref="NeutralReportGroup"/> objects that represents all alternative NeutralReportGroups for a given style file.
    ///</summary>
    public class NeutralReportGroups : INotifyPropertyChanged
    {
        #region Private Members

        private NeutralReportGroup _selectedGroup;
        private readonly StyleNode _view;
        private ObservableCollection<NeutralReportGroup> _nonActiveGroups = null;
        private ObservableCollection<NeutralReportGroup> _activeGroups = null;
        private ObservableCollection<NeutralReportGroup> _visibleGroups = null;        
        private StyleNode _selectedReportItem;        

        #endregion

        #region Constructor

        /// <summary>
        /// Every name in allGroupNames becomes exactly one group; it starts active and visible only
        /// when groupNames also lists it, so the two collections never share a group.
        /// </summary>
        public NeutralReportGroups(ref StyleNode view, IList<string> groupNames, IList<string> allGroupNames)
        {
            _view = view;
            _activeGroups = new ObservableCollection<NeutralReportGroup>();
            _nonActiveGroups = new ObservableCollection<NeutralReportGroup>();
            _visibleGroups = new ObservableCollection<NeutralReportGroup>();

            foreach (var groupName in allGroupNames) 
            {
                if (groupNames.Contains(groupName))
                {
                    _activeGroups.Add(new NeutralReportGroup(ref _view, this) { GroupName = groupName, GroupVisible = true });
                }
                else
                {
                    _nonActiveGroups.Add(new NeutralReportGroup(ref _view, this) { GroupName = groupName, GroupVisible = false });
                }
            }

            // Runs after both collections are filled so the first active group gets selected,
            // activated and given its first report item.
            SelectFirst();

            ShowGroupCommand = new DelegateCommand<NeutralReportGroup>(ShowGroup);
            CopyGroupCommand = new DelegateCommand<NeutralReportGroup>(CopyGroup);
            HideGroupCommand = new DelegateCommand<object>(HideGroup);            
        }
        #endregion

        #region Commands
        public ICommand ShowGroupCommand
        {
            get;
            private set;
        }

        public ICommand CopyGroupCommand
        {
            get;
            private set;
        }

        public ICommand HideGroupCommand
        {
            get;
            private set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// If we find a group with a name greater than the one potentially being inserted, we 
        /// can insert at that location
        /// </summary>
        /// <param name="group"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        private static int GetInsertIndex(ObservableCollection<NeutralReportGroup> group, string groupName, int startOffset)
        {
            // Returns startOffset unchanged when the collection has no more than startOffset
            // items, so the new group is appended at that position.
            int index = startOffset;

            
            if (group.Count > startOffset)
            {
                for (; index < group.Count; index++)
                {
                    // Stops at the first name equal to or after groupName ignoring case; with
                    // names "A","C" and offset 0, inserting "B" gives index 1.
                    if (string.Compare(group[index].GroupName, groupName, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }
                    break;
                }
            }    


            return index;
        }

        /// <summary>
        /// Manages move of group from non active group collection to active group collection
        /// </summary>
        /// <param name="group">group to mve</param>
        internal void ShowGroup(NeutralReportGroup group)
        {
            if (_nonActiveGroups != null && group != null)
            {
                _nonActiveGroups.Remove(group);

                //do an alphabetic insert
                _activeGroups.Insert(GetInsertIndex(_activeGroups, group.GroupName, 1), group);

                // Setting GroupVisible on an invisible group is left to select it; only an already
                // visible group is selected directly here.
                if (!group.GroupVisible)
                {
                    group.GroupVisible = true;
                }
                else
                {
                    SelectedGroup = group;
                }
                
                OnPropertyChanged("HasAvailableGroups");
                OnPropertyChanged("NonActiveGroups");
                OnPropertyChanged("ActiveGroups");
            }
        }

        /// <summary>
        /// Manages move of group from active group collection to non active group collection
        /// </summary>
        /// <param name="group">group to move</param>
        internal void HideGroup(object groups)
        {
            // Acts on the selected group, not the command parameter, which is ignored.
            if (_activeGroups != null && _selectedGroup != null)
            {
                //store the group
                var group = _selectedGroup;
                //start delete
                bool ok = true;

                // If the user wants to delete a part from the report description, and that group contains columns, 
                // they will delete all the contents of the group
                if (group.HasColumns)
                {
                    // Since they don't know what is in the group, and aren't really thinking that they will get rid of
                    // those columns, we should ask them about it.
                    string message = Resources.Report_Preview_Delete_Warning + "\n" + Resources.Report_Preview_Delete_Continue;
                    MessageBoxResult result = MessageBox.Show(message, Resources.Report_Preview_Delete_Caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                    {
                        // The user doesn't want to delete stuff.  Get out.
                        ok = false;
                    }
                }
                if (ok)
                {
                    // If the 'group' was contributing columns we should remove them here, but first store the index of where the group is
                    int removedIndex = _activeGroups.IndexOf(group);
                    if (group.HasColumns)
                    {
                        // Columns are emptied before the group leaves the active list, and only
                        // after the user has agreed.
                        group.Empty((StyleCollectionNode)_view);
                    }
                    //reset visible
                    group.GroupVisible = false;

                    //remove it from active list
                    _activeGroups.Remove(group);

                    //do an alphabetic insert
                    _nonActiveGroups.Insert(GetInsertIndex(_nonActiveGroups, group.GroupName, 0), group);

                    // Selects the visible group just above the removed one; SelectGroup(int)
                    // clamps -1 up to 0.
                    SelectGroup(removedIndex - 1);

                    OnPropertyChanged("HasAvailableGroups");
                    OnPropertyChanged("NonActiveGroups");
                    OnPropertyChanged("ActiveGroups");
                }
            }
        }

        /// <summary>
        /// Copies attributes and sort keys from the selected source (must be an active group)
        /// into the active group selected (must be empty of sort attributes)
        /// </summary>
        /// <param name="group">Source group of sort atttibutes and sort keys</param>
        internal void CopyGroup(NeutralReportGroup group)
        {
            if (_activeGroups != null && group != null)
            {
                //copying can be fairly expenensive. Let's use the busy cursor
                Cursor theCurrentCursor = Mouse.OverrideCursor;

                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    // Copies into the selected group from the passed source group.
                    SelectedGroup.CopyAttributes((StyleCollectionNode)_view, group);
                    OnPropertyChanged("HasAvailableGroups");
                    OnPropertyChanged("SelectedGroupHasGroupsToCopy");
                    OnPropertyChanged("HasColumns");
                }
                finally
                {
                    Mouse.OverrideCursor = theCurrentCursor;
                }
            }
        }

        #endregion

        #region Properties

        public ObservableCollection<NeutralReportGroup> NonActiveGroups
        {
            get
            {
                if (_nonActiveGroups == null)
                {
                    _nonActiveGroups = new ObservableCollection<NeutralReportGroup>();
                }
                return _nonActiveGroups;
            }
        }

        public ObservableCollection<NeutralReportGroup> ActiveGroups
        {
            get
            {
                if (_activeGroups == null)
                {
                    _activeGroups = new ObservableCollection<NeutralReportGroup>();
                }
                return _activeGroups;
            }
        }

        public ObservableCollection<NeutralReportGroup> VisibleGroups
        {
            get
            {
                if (_visibleGroups == null)
                {
                    _visibleGroups = new ObservableCollection<NeutralReportGroup>();
                }
                return _visibleGroups;
            }
        }

        /// <summary>
        /// True of group list contains 1 or more items
        /// </summary>
        public bool HasAvailableGroups
        {
            get 
            {
                // True when at least one group is still hidden and can be shown.
                return _nonActiveGroups.Count > 0; 
            }
        }

        /// <summary>
        /// True if any active group has column attributes
        /// </summary>
        public bool HasGroupsToCopy
        {
            get 
            {
                foreach (var group in _activeGroups)
                {
                    if (group.HasColumns) 
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True if <paramref name="group"/> can be deleted [not first alphabetically]
        /// </summary>
        /// <param name="group">group to test</param>
        /// <returns>true if <paramref name="group"/> can be deleted [not first alphabetically]</returns>
        internal bool CanDeleteGroup(NeutralReportGroup group)
        {
            // Index 0 and groups missing from the active list (-1) both return false.
            return _activeGroups.IndexOf(group) > 0;
        }

        public bool CanDeleteSelectedGroup
        {
            get 
            {
                bool result = false;
                if (_selectedGroup != null)
                {
                    result = CanDeleteGroup(_selectedGroup);
                }
                return result;
            }
        }

        public bool SelectedGroupHasGroupsToCopy
        {
            get
            {
                bool result = false;
                //if selectedGroup has columns - don't even bother
                if (_selectedGroup != null && !_selectedGroup.HasColumns)
                {
                    result = HasGroupsToCopy;
                }
                return result;
            }
        }

        /// <summary>
        /// Called when no group is selected because nothing is setting the SelectedGroup property.
        /// </summary>
        private void SelectFirst()
        {
            // If there is any group available, we can select the first one.
            if (_activeGroups.Count > 0)
            {
                SelectGroup(_activeGroups[0]);
            }
        }

        public NeutralReportGroup SelectedGroup
        {
            get
            {
                // When no group is selected, we need to pick a group for the report preview
                if (_selectedGroup == null) 
                {
                    // The getter may change the selection and raise notifications when nothing is
                    // selected yet.
                    SelectFirst();
                }
                return _selectedGroup; 
            }

            set
            {
                SelectGroup(value);
            }
        }

        /// <summary>
        /// Selects the visible group at the given index, clamped to the valid range.
        /// </summary>
        /// <param name="index"></param>
        private bool SelectGroup(int index)
        {
            // Responsible for just limiting the index we send to SelectGroup, which is responsible for 
            // inter-class cleanup and informing other listeners of the property change.
            index = Math.Max(0, Math.Min((index), _visibleGroups.Count - 1));
            //if we return false, then there were no more groups to activate
            return SelectGroup(_visibleGroups[index]);            
        }

        /// <summary>
        /// Selects the group, switching the SelectedGroup property to the one with the name sent in.
        /// </summary>
        /// <param name="groupName"></param>
        public void SelectGroup(string groupName)
        {
            // If it all works right, we should now be able to convert the group name to the object
            //ATTENTION: groupName is case insensitive
            var group = GroupByName(_visibleGroups, groupName);

            if (group != null)
            {
                // Send the group point to the actually select function.
                SelectedGroup = group;
            }
        }

        /// <summary>
        /// Responsible for validating incoming value, doing class clean up, informing listeners of change
        /// </summary>
        /// <param name="value">Value to select</param>
        /// <returns>true if <paramref name="value"/> was successfully selected</returns>
        public bool SelectGroup(NeutralReportGroup value)
        {
            bool result = false;

            // The inner check repeats this one, so the else branch never runs and an unchanged
            // selection returns false.
            if (_selectedGroup != value)
            {
                // Check if value was visible - if so we selected something else in the group
                if (_selectedGroup != value)
                {
                    var oldGroup = _selectedGroup;

                    // The new group is stored before the old one is deactivated so Activate
                    // callbacks already see the new selection.
                    _selectedGroup = value;
                    if (oldGroup != null)
                    {
                        oldGroup.Activate(false);
                    }
                    if (_selectedGroup != null)
                    {
                        _selectedGroup.Activate(true);
                    }

                    // Assumes value is not null; passing null dereferences it here.
                    _selectedGroup.GroupVisible = true;

                    //Make sure the report item is valid for the new selected group
                    SelectFirstReportItem();

                    //got it selected
                    result = true;

                    //send off notifications
                    OnPropertyChanged("SelectedGroup");
                    OnPropertyChanged("SelectedGroupHasGroupsToCopy");
                    OnPropertyChanged("HasAvailableGroups");
                }
                else //already selected
                {
                    // We were already on group sort, so get out, and don't resend the property change
                    // indicates we successfully changed from input value to first element
                    result = _visibleGroups.IndexOf(_selectedGroup) == 0;
                }
            }            

            return result;
        }


        /// <summary>
        /// Raises changed events for any sorted column data
        /// </summary>
        /// <param name="selectionOnly">If true will only raise changes to the list that indicates which one is selected</param>
        public void RaiseSortedColumnsDataChanged(bool selectionOnly, bool raiseButtonDataChanged)
        {
            if (!selectionOnly)
            {
                OnPropertyChanged("NonActiveGroups");
                OnPropertyChanged("ActiveGroups");
                OnPropertyChanged("VisibleGroups");
            }
            // These three are raised even when selectionOnly is true because they depend on column
            // content.
            OnPropertyChanged("HasGroupsToCopy");
            OnPropertyChanged("SelectedGroupHasGroupsToCopy");
            OnPropertyChanged("HasAvailableGroups");
        }


        #endregion        

        #region INotifyPropertyChanged Members


        private void OnPropertyChanged(string propertyName)
        {
            // Event is checked for null so raising with no subscribers does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion   


        #region COM ONLY: Ordered Group Mangement

        /// <summary>
        /// Handles Groups that are visible or invisible.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="visible"></param>
        /// <returns>true if removing an item</returns>
        internal bool UpdateVisibleGroups(NeutralReportGroup group, bool visible)
        {
            // If there is not one in the collection already, we will need to send off an ADD event.
            bool isAdd = true;


            // Either insert or add the group to the visibleGroups ObservableCollection
            if (visible)
            {
                //always insert with respect to startOffset = 0
                if (_visibleGroups.Count == 0)
                {
                    // The first visible group is added directly; later ones use offset 1 so the
                    // first one keeps index 0.
                    _visibleGroups.Add(group);
                }
                else
                {
                    _visibleGroups.Insert(GetInsertIndex(_visibleGroups, group.GroupName, 1), group);
                }
            }
            else if (CanDeleteGroup(group))
            {
                // if we were given a group that should be removed but wasn't in the collection to begin with,
                // don't remove something that doesn't exist. That would be pointless
                _visibleGroups.Remove(group);
                isAdd = false;
            }

            return isAdd;
        }

        public NeutralReportGroup GroupByName(string groupName)
        {
            return GroupByName(_activeGroups, groupName);
        }

        public NeutralReportGroup GroupByName(ObservableCollection<NeutralReportGroup> groups, string groupName)
        {
            NeutralReportGroup result = null;
            var index = 0;
            while ((index < groups.Count) && (result == null))
            {                
                // Match ignores case and returns the first one found, so duplicates past it are
                // never returned.
                if (string.Compare(groups[index].GroupName, groupName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result = groups[index];
                }
                else
                {
                    ++index;
                }
            }
            return result;
        }

        public ReportAttributeLocator GetAttributeLocator(string groupName)
        {
            NeutralReportGroup searchedGroup = GroupByName(_visibleGroups, groupName);
            if (searchedGroup != null)
            {
                return searchedGroup.AttributeLocator;
            }
            return null;
        }
        #endregion

        #region Selected Report Item - Delegate Support

        public void UpdateSelectedGroup()
        {
            foreach (var group in _activeGroups)
            {
                // Exactly one group, the selected one, ends up active across both collections.
                group.Activate(group == _selectedGroup);
            }

            foreach (var group in _nonActiveGroups)
            {
                group.Activate(group == _selectedGroup);
            }
        }

        #endregion

        #region Columns - COM ONLY PROPERTIES

        public StyleNode SelectedReportItem
        {
            get { return _selectedReportItem; }
            set
            {
                if (_selectedReportItem != value)
                {
                    if (value != null)
                    {
                        // The item's "Group" value picks the group; an unknown name leaves the
                        // selection as it was.
                        var groupName = value["Group"].ToString();

                        // Select the group that corresponds to the incoming report item.
                        SelectGroup(groupName);
                    }

                    // Every active group is told the new item, including null, before the field is
                    // stored.
                    foreach (var group in _activeGroups)
                    {
                        group.SelectItem(value);
                    }
                    
                    _selectedReportItem = value;
                    UpdateSelectedGroup();
                    OnPropertyChanged("SelectedReportItem");
                }
            }
        }

        /// <summary>
        /// If the SelectedReportItem hasn't been set, we should set it to something.  This is the first item in the first valid sort group.
        /// </summary>
        private void SelectFirstReportItem()
        {
            SelectedGroup.SelectFirstItem(_selectedReportItem);          
        }

        #endregion
    }
}
