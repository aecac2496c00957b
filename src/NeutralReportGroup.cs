using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Pelrenor.PersonalISOGEN.ISOGENControlPanel.GalleryImages;
using Microsoft.Practices.Prism.Commands;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
  /// <summary>
  /// A group of attributes for a Neutral report displayed on the Design & Interface Tabs.  Contains an attribute
  /// column locator class.
  /// </summary>
  public class NeutralReportGroup : INotifyPropertyChanged
  {
    private const string START = "Start";
    private const string GROUP = "Group";
    protected const string ATTRIBUTE_NAME = "AttributeName";
    protected const string MAX_CHARS = "MaxChars";
    private const string CONTEXT = "Context";
    private const string ENABLED = "Enabled";
    private readonly StyleCollectionNode _view;
    private readonly NeutralReportGroups _owner;
    private ReportAttributeLocator _attributeLocator;
    private string _groupName;
    private bool _groupVisible;
    private ObservableCollection<StyleNode> _sortedColumns;

    public ICommand CopyGroupCommand { get; private set; }

    #region Constructors
    public NeutralReportGroup(ref StyleNode view, NeutralReportGroups owner)
    {
      _view = view as StyleCollectionNode;
      _owner = owner;

      //Create Commands
      this.CopyGroupCommand = new DelegateCommand<NeutralReportGroup>(this.CopyGroup);
    }
    #endregion

    #region Command Handling
    protected void CopyGroup(NeutralReportGroup group)
    {
      if (group != null)
      {
        // The previous override cursor is restored in the finally block, so an exception during
        // the copy cannot leave the wait cursor in place.
        var storedCursor = System.Windows.Input.Mouse.OverrideCursor;
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        try
        {
          CopyAttributes(_view, group);
        }
        finally
        {
          System.Windows.Input.Mouse.OverrideCursor = storedCursor;
        }
      }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Returns the sorted list of collection nodes for the group
    /// </summary>
    /// <returns></returns>
    internal IList<StyleNode> GetSortedList()
    {
      return SortedColumns.ToList();
    }
    /// <summary>
    /// Locator class used to find sections within a given
    /// group
    /// </summary>
    public ReportAttributeLocator AttributeLocator
    {
      get
      {
        if (_attributeLocator == null) 
        {
          _attributeLocator = new ReportAttributeLocator(new GetSortedListDelegate(this.GetSortedList));
          
        }
        return _attributeLocator;
      }
    }
    /// <summary>
    /// Group Name
    /// </summary>
    public string GroupName
    {
      get { return _groupName; }
      set
      {
        _groupName = value;
        OnPropertyChanged("GroupName");
      }
    }
    /// <summary>
    /// Indicates if the currently processed group is to be visible
    /// </summary>
    public bool GroupVisible
    {
      get { return _groupVisible; }
      set
      {
        if (_groupVisible != value)
        {
          // The owner decides whether the change is accepted and returns the value the flag should
          // end up with.
          bool acceptedValue = _owner.UpdateVisibleGroups(this, value);
          if (_groupVisible != value) 
          {
            _groupVisible = acceptedValue; // restore the "Backing Property" if the update failed.
            if (_groupVisible) 
            {
              _owner.SelectGroup(this);
            }
            OnPropertyChanged("GroupVisible");
          }
        }
      }
    }

    public bool IsSelectedAndEmpty
    {
      get
      {
        return ((_owner.SelectedGroup == this) && (this.SortedColumns.Count == 0));
      }
    }
    public bool IsSelectedAndCanDelete
    {
      get
      {
        return ((_owner.SelectedGroup == this) && _owner.CanDeleteSelectedGroup);
      }
    }
    /// <summary>
    /// Should be called when data has changed in the group partially fired because binding datagrid
    /// here when it changes looks too odd.
    /// </summary>
    public void DataChanged(bool viewChanged, bool clearSortedColumns)
    {
      if (clearSortedColumns)
      {
        ClearSortedColumns();
      }
      if (viewChanged)
      {
        OnPropertyChanged("SortedColumns");
      }
      OnPropertyChanged("HasColumns");
      OnPropertyChanged("HasColumns");
      OnPropertyChanged("IsSelectedAndEmpty");
      OnPropertyChanged("SelectedGroupHasGroupsToCopy");
      OnPropertyChanged("IsSelectedAndCanDelete");
    }

    /// <summary>
    /// Returns the columns of the group sorted by their start
    /// </summary>
    /// <returns></returns>
    public ObservableCollection<StyleNode> SortedColumns
    {
      get 
      {
        if (_sortedColumns == null)
        {
          // Columns are matched to the group by name ignoring case and ordered by their Start
          // value; the result is cached until ClearSortedColumns is called.
          var sortedColumns = _view.Where(x => x[GROUP].ToString().Equals(GroupName, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x[START]);
          _sortedColumns = new ObservableCollection<StyleNode>(sortedColumns);
        }
        return _sortedColumns;
      }
    }
    public bool HasColumns
    {
      get
      {
        bool returnValue = false;
        // Reports false while the cache has not been built, without forcing it to load.
        if (_sortedColumns != null)
        {
          returnValue = SortedColumns.Count > 0;
        }
        return returnValue;
      }
    }

    void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion
    #region Copy Functionality
    internal void CopyAttributes(StyleCollectionNode view, NeutralReportGroup group)
    {
      IList<StyleNode> columns = group.GetSortedList();

      StyleNode newSelectedItem = null;
      try
      {
        foreach (StyleNode node in columns)
        {
          // Each copied column is given this group's name, so the copies become members of this
          // group and not of the source group.
          int loc = view.Add();
          view[loc][ATTRIBUTE_NAME] = node[ATTRIBUTE_NAME];
          view[loc][START] = node[START];
          view[loc][CONTEXT] = node[CONTEXT];
          view[loc][GROUP] = this.GroupName;
          view[loc][ENABLED] = node[ENABLED];
          view[loc][MAX_CHARS] = node[MAX_CHARS];
          if (newSelectedItem == null)
          {
            newSelectedItem = view[loc];
          }
        }
        // DataChanged(true, true) drops the cached sorted columns so the new nodes are picked up
        // on the next read.
        this.AttributeLocator.LastWidth = group.AttributeLocator.LastWidth;
        this.DataChanged(true, true);
      }
      finally
      {
        // Runs in finally so the first copied column is selected even when a later copy step
        // throws; with an empty source group the selection becomes null.
        this.SelectedReportItem = newSelectedItem;
      }
    }
    internal void Empty(StyleCollectionNode view)
    {
      // The list is taken as a copy before removing nodes, so removing from the view does not
      // disturb the loop.
      IList<StyleNode> columns = this.GetSortedList();
      foreach (StyleNode node in columns)
      {
        view.Remove(node);
      }
      this.DataChanged(true, true);
    }
    #endregion
    #region Additional Proxy Functionality
    /// <summary>
    /// Returns the list of defined groups from the owner
    /// </summary>
    public ObservableCollection<NeutralReportGroup> ActiveGroups
    {
      get
      {
        return _owner.ActiveGroups;
      }
    }
    /// <summary>
    /// Returns true if there are active groups defined for the viewing report
    /// </summary>
    public bool SelectedGroupHasGroupsToCopy
    {
      get { return _owner.SelectedGroupHasGroupsToCopy; }
    }
    #endregion

    /// <summary>
    /// Activates all reports attributes if not active and will fire proper property notifications,
    /// and inactivates all attributes if active.
    /// </summary>
    internal void Activate(bool state)
    {
      bool dataChanged = false;
      IList<StyleNode> nodeList = this.GetSortedList();
      foreach (StyleNode node in nodeList)
      {
        if (node.IsActive != state) 
        {
          node.IsActive = state;
          dataChanged = true;
        }
      }
      // SortedColumns is only re-announced when a node's IsActive value actually changed; the
      // cache is kept.
      this.DataChanged(dataChanged, false);
    }

    /// <summary>
    /// the selected report item
    /// </summary>
    public StyleNode SelectedReportItem
    {
      get
      {
        return _selectedReportItem;
      }
      set
      {
        // Setting this only forwards the value to the owner; the stored selection changes when the
        // owner calls SelectItem.
        if (_owner != null) 
        {
          _owner.SelectedReportItem = value; 
        }
      }
    }

    private StyleNode _selectedReportItem;
    internal void SelectItem(StyleNode value)
    {
      // Reads SortedColumns, which rebuilds the cache that DataChanged may have cleared; a value
      // that is not one of this group's columns clears the selection.
      if (SortedColumns.Contains(value)) 
      {
        _selectedReportItem = value; 
      }
      else
      {
        _selectedReportItem = null;
      }
      this.OnPropertyChanged("SelectedReportItem");
    }

    internal void SelectFirstItem(StyleNode node)
    {
      if (_selectedReportItem != node) 
      {
        // Selects the first column in Start order, or nothing when the group is empty.
        if (_sortedColumns.Count > 0)
        {
          this.SelectedReportItem = _sortedColumns[0]; 
        }
        else
        {
          this.SelectedReportItem = null;
        }
      }
    }

    public void ClearSortedColumns()
    {
      _sortedColumns = null;
    }
  }
}
