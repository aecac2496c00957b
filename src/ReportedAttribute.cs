namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// This generic facade class is designed only to allow WPF to identify when certain nodes/attributes are to be highlighted.
    /// </summary>
    public class ReportedAttribute : INotifyPropertyChanged, IWeakEventListener, IEquatable<ReportedAttribute>
    {
        /// <summary>
        /// The attribute name read from each report settings entry, and also the last path segment
        /// that marks an attribute change in StylePropertyChanged.
        /// </summary>
        private const string ATTRIBUTE_NAME = "AttributeName";

        private readonly IStyleModel _styleModel;

        private readonly ReportDefinition _owner;

        public ReportedAttribute(IStyleModel styleModel, string id, string context, ReportDefinition owner)
        {
            _styleModel = styleModel;
            Id = id;
            _owner = owner;
            Context = context;

            // Both subscriptions are weak, so the settings collection and the style model do not
            // keep this facade alive.
            CollectionChangedEventManager.AddListener(_owner.ReportSettingsCollectionNode, this);
            StylePropertyChangedWeakEventManager.AddListener(styleModel, this);
        }

        /// <summary>
        /// Gets or sets the context for the attribute - used to indicate that this attribute is to be used for specific
        /// properties belonging to a specific component type.
        /// </summary>
        public object Context { get; set; }

        public string DisplayName
        {
            get
            {
                // Id is looked up as a host attribute here, while IsInCurrentReport compares it
                // against ISOGEN attribute names.
                return _styleModel.ProjectManagerStyle.AttributeMap.GetHostAttribute(Id);
            }
        }

        private string GetIsogenAttribute(string attribute)
        {
            // Names with no mapped ISOGEN attribute are compared as they stand.
            string isogenAttribute = _styleModel.ProjectManagerStyle.AttributeMap.GetIsogenAttribute(attribute);
            if (string.IsNullOrEmpty(isogenAttribute))
            {
                return attribute;
            }

            return isogenAttribute;
        }

        public bool IsInCurrentReport
        {
            get
            {
                // Each entry's AttributeName is mapped to its ISOGEN name and compared with Id,
                // ignoring case. An empty settings collection gives false.
                return _owner.ReportSettingsCollectionNode.FirstOrDefault(
                    x => GetIsogenAttribute(x[ATTRIBUTE_NAME].ToString()).Equals(Id, StringComparison.OrdinalIgnoreCase)) 
                    != null;
            }
        }

        public string Id { get; private set; }

        #region [ InotifyPropertyChanged Members ]

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged for values.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="propertyExpression">The property expression.</param>
        private void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
        {
            if (PropertyChanged != null)
            {
                System.Linq.Expressions.MemberExpression memberExpression = propertyExpression.Body as System.Linq.Expressions.MemberExpression;
                if (memberExpression != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
                    return;
                }

                throw new ArgumentException("propertyExpression should represent access to a member");
            }
        }

        #endregion [ InotifyPropertyChanged Members ]

        #region [ IWeakEventListener Members ]

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(StylePropertyChangedWeakEventManager))
            {
                var pcArgs = (PropertyChangedEventArgs)e;

                //  if it is the old school panel property...
                if (pcArgs.PropertyName.StartsWith(_owner.ReportSettingsCollectionNode.Path) &&
                    pcArgs.PropertyName.Contains('[') &&
                    pcArgs.PropertyName.Substring(pcArgs.PropertyName.LastIndexOf(".") + 1) == ATTRIBUTE_NAME)
                {
                    // This matches names under the settings collection path that contain an
                    // indexer and end in ".AttributeName", such as a path followed by
                    // "[2].AttributeName".
                    RaisePropertyChanged(() => IsInCurrentReport);
                }
                return true;
            }

            if (managerType == typeof(CollectionChangedEventManager))
            {
                var ccArgs = (NotifyCollectionChangedEventArgs)e;
                string path = null;
                if (ccArgs.Action == NotifyCollectionChangedAction.Add)
                {
                    // Only the first added or removed item is inspected, so batch changes are
                    // judged by their first element.
                    path = ((StyleNode) ccArgs.NewItems[0]).Path;
                }
                else if (ccArgs.Action == NotifyCollectionChangedAction.Remove)
                {
                    // For Reset, Replace or Move actions path stays null, and the settings
                    // collection may now hold other attributes.
                    path = ((StyleNode) ccArgs.OldItems[0]).Path;
                }

                //  if the collection that changed is where the attributes are stored...
                if (path == null || path.StartsWith(_owner.ReportSettingsCollectionNode.Path))
                {
                    RaisePropertyChanged(() => IsInCurrentReport);
                }

                return true;
            }

            return false;
        }

        #endregion [ IWeakEventListener Members ]

        #region [ Equality overrides ]

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Ignores case, as Equals does.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Id);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as ReportedAttribute;
            if (other == null)
            {
                return false;
            }

            return Id.Equals(other.Id, StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(ReportedAttribute other)
        {
            if (other == null)
            {
                return false;
            }

            return Id.Equals(other.Id, StringComparison.OrdinalIgnoreCase);
        }

        #endregion [ Equality overrides ]
    }
}
