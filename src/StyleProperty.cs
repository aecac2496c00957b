namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
	using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;
	using System;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// This is a place holder for any configuration specific methods and/or properties 
    /// that apply to a particular property of a StyleNode.  This is partial implementation of what the
    /// style nodes will be once reflection is no longer going to be supported. The only thing that will change is
    /// the return value of the Descriptor member.
    /// </summary>
    public class StyleProperty : INotifyPropertyChanged, IWeakEventListener
    {
        private readonly StyleNode _node;

        private readonly string _name;

        /// <summary>
        /// The listener is filtered to this property's name, so changes to other properties of the
        /// node are ignored.
        /// </summary>
        internal StyleProperty(StyleNode node, string name)
        {
            _node = node;
            _name = name;

            PropertyChangedEventManager.AddListener(_node, this, _name);
        }

        /// <summary>
        /// The finalizer unsubscribes from the weak event manager. Because of this, the node's
        /// listener list does not keep dead entries.
        /// </summary>
        ~StyleProperty()
        {
            if (_node != null)
            {
                PropertyChangedEventManager.RemoveListener(_node, this, _name);
            }
        }

        public string Path
        {
            // For example, node path "Content.Droprates" and name "Colour" give
            // "Content.Droprates.Colour".
            get { return _node.Path + "." + _name; }
        }

        public string Name
        {
            get { return _name; }
        }

        public StyleNode Node
        {
            get { return _node; }
        }

        public object Value
        {
            get { return Node[Name]; }
            set
            {
                // Every assignment creates a new descriptor, and it is null for names the node has
                // no configuration for; those are handed to the node as they are.
                var valueUpdateType = Descriptor?.DataType;
                switch (valueUpdateType)
                {
                    case StyleConfigurationProperty.DataTypes.Int:
                        // Numeric editors can supply doubles. For Int they are converted to
                        // Int32, which rounds to even, so 2.5 becomes 2 and 3.5 becomes 4.
                        Node[Name] = value is double ? Convert.ToInt32(value) : value;
                        break;
                    default:
                        Node[Name] = value;
                        break;
                }
            }
        }

        public string ExpandedValue
        {
            get { return Node.GetExpandedPropertyValue(Name); }
            // The write path stores the given text as the raw value. It does not store any
            // expanded form.
            set { Value = value; }
        }

        public StylePropertyDescriptor Descriptor
        {
            get { return Node.GetPropertyDescriptor(Name); }
        }

        #region [ IWeakEventListener Members ]

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                // Any change to the node property refreshes both the raw and the expanded
                // bindings.
                OnPropertyChanged();
                return true;
            }

            return false;
        }

        #endregion [ IWeakEventListener Members ]

        #region [ InotifyPropertyChanged Members ]

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                PropertyChanged(this, new PropertyChangedEventArgs("ExpandedValue"));
            }
        }

        #endregion [ INotifyPropertyChanged Members ]
    }
}
