namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models.Properties;
    using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// An instance of AText for each ISOGEN option switch
    /// </summary>
    public class AText : INotifyPropertyChanged, IWeakEventListener
    {
        private const String ALTERNATE_TEXT_COLLECTION = "AlternativeTexts";
        private const String ALTERNATE_TEXT = "AlternateText";
        private const String ISOGEN_TEXT_ID = "ISOGENTextID";

        /// <summary>
        /// The reference to the style model
        /// </summary>
        private readonly StyleCollectionNode _styleCollectionNode;
        private readonly ConfigurationATextDefault _atextDefault;
        private StyleNode _styleNode;
        private readonly IStyleModel _styleModel;

        #region constructors
        /// <summary>
        /// constructor - used internally from within the StyleModel
        /// </summary>
        /// <param name="styleModel">style model</param>
        /// <param name="atextDefault">configuration atext default</param>
        internal AText (IStyleModel styleModel, ConfigurationATextDefault atextDefault)
        {
            _styleModel = styleModel;
            // The alternate texts of every option switch share one collection node; this instance
            // only ever owns the entry whose ISOGENTextID equals IsogenId.
            _styleCollectionNode = (StyleCollectionNode)styleModel[ALTERNATE_TEXT_COLLECTION];
            _atextDefault = atextDefault;
            this.IsogenId = _atextDefault.IsogenTextID;
            this.DisplayName = _atextDefault.DisplayName;
            this.Description = _atextDefault.Description;
            this.DefaultText = _atextDefault.DefaultText;
            this.SupportsSubstitution = _atextDefault.SupportsSubstitution;
            this.SubstitutionSource = this.SupportsSubstitution ? _atextDefault.SubstitutionSource : Resources.None;
            this.SupportsNewLine = _atextDefault.SupportsNewLine;
            this.Deprecated = _atextDefault.Deprecated;
            // The first entry with a matching ID is taken; if none matches, HasText stays false
            // until Text is first set to a non-null value.
            foreach (StyleNode node in _styleCollectionNode)
            {
                if ((int)node[ISOGEN_TEXT_ID] == this.IsogenId)
                {
                    _styleNode = node;
                    break;
                }
            }

            // Weak subscriptions keep the shared collection and style model from holding this
            // instance alive, which is what lets the finalizer run at all.
            System.Collections.Specialized.CollectionChangedEventManager.AddListener(_styleCollectionNode, this);
            StylePropertyChangedWeakEventManager.AddListener(_styleModel, this);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        /// <remarks>Unsubscribe to the global event we subscribed in the constructor</remarks>
        ~AText()
        {
            if (_styleModel != null) 
            {
                StylePropertyChangedWeakEventManager.RemoveListener(_styleModel, this);
            }
            if (_styleCollectionNode != null)
            {
                System.Collections.Specialized.CollectionChangedEventManager.RemoveListener(_styleCollectionNode, this);
            }
        }
        #endregion

        #region StyleNode Properties
        /// <summary>
        /// Updates/Creates the atext for the isogen option switch
        /// </summary>
        public String Text
        {
            get
            {
                // Returns null rather than DefaultText when no entry exists, so callers can tell
                // "not set" from "set to the default".
                return _styleNode != null ? _styleNode[ALTERNATE_TEXT].ToString() : null;
            }
            set
            {
                // A null assignment is ignored rather than removing the entry; RemoveText is the
                // only way to clear it.
                if (value != null)
                {
                    if (_styleNode == null)
                    {
                        // The new entry is tagged with IsogenId straight after it is added, so the
                        // collection-changed handler and later lookups can tell which AText it
                        // belongs to.
                        int index = _styleCollectionNode.Add();
                        _styleNode = _styleCollectionNode[index];
                        _styleNode[ISOGEN_TEXT_ID] = IsogenId;
                    }
                    _styleNode[ALTERNATE_TEXT] = value;
                }
            }
        }

        /// <summary>
        /// Returns a value indicating whether this instance has an image.
        /// </summary>
        public bool HasImage
        {
            get
            {
                return this.Image != null;
            }
        }
        
        /// <summary>
        /// Returns an image for the alternative text option switch number.
        /// </summary>
        public Drawing Image
        {
            get
            {
                // The image is looked up among the valid values of the ISOGENTextID property by
                // comparing strings, e.g. IsogenId 12 matches the valid value "12".
                ValidValue value = ((IntStylePropertyDescriptor)_styleCollectionNode.GetMemberPropertyDescriptor(ISOGEN_TEXT_ID)).
                                            ValidValues.FirstOrDefault(x => x.Value == IsogenId.ToString());
                return value == null ? null : value.Image;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the atext has a defined datastore value or not.
        /// </summary>
        /// <remarks>Will return false if the ISOGEN option switch was not explicitly set.</remarks>
        public Boolean HasText
        {
            get
            {
                return _styleNode != null;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Will remove the ISOGEN option switch from the datastore
        /// </summary>
        /// <remarks>has no actual effect if the option switch is not set in the datastore</remarks>
        public void RemoveText()
        {
            if (_styleNode != null)
            {
                // The reference is not cleared here; it is reset to null by the Remove
                // notification handled in ReceiveWeakEvent.
                _styleCollectionNode.Remove(_styleNode);
            }
        }
        #endregion

        #region ConfigurationATextDefault passthroughs
        /// <summary>
        /// The ISOGEN option switch number for this atext.
        /// </summary>
        public int IsogenId
        {
            get; private set;
        }

        /// <summary>
        /// The Display name for this option switch
        /// </summary>
        public String DisplayName
        {
            get; private set;
        }

        /// <summary>
        /// Indicates whether there is a description for this option switch
        /// </summary>
        public Boolean HasDescription
        {
            get
            {
                return !String.IsNullOrEmpty(this.Description);
            }
        }

        /// <summary>
        /// The description of the option switch
        /// </summary>
        public String Description
        {
            get; private set;
        }

        /// <summary>
        /// The default text for this option switch
        /// </summary>
        public String DefaultText
        {
            get; private set;
        }

        /// <summary>
        /// Indicates whether this option switch supports a macro substitution
        /// </summary>
        public bool SupportsSubstitution
        {
            get; private set;
        }

        public String SupportsSubstitutionText
        {
            get
            {
                return SupportsSubstitution ? Resources.Yes : Resources.No;
            }
        }

        /// <summary>
        /// Indicates the substitution source for this option switch
        /// </summary>
        public String SubstitutionSource
        {
            get; private set;
        }
        #endregion

        #region ConfigurationATextDefault properties - not implemented in Control Panel
        /// <summary>
        /// Indicates whether this option switch supports a new line / multi-line text
        /// </summary>
        /// <remarks>Not yet Implemented in Customer Panel</remarks>
        public bool SupportsNewLine
        {
            get; private set;
        }

        /// <summary>
        /// Not Implemented - has the atext been deprecated
        /// </summary>
        public bool Deprecated
        {
            get; private set;
        }

        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (PropertyChanged != null)
            {
                var memberExpression = propertyExpression.Body as MemberExpression;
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
        #endregion

        /// <summary>
        /// weak event handler
        /// </summary>
        /// <param name="managerType">the event manager type</param>
        /// <param name="sender">the sender</param>
        /// <param name="e">arguments</param>
        /// <returns>yes if the change affects this atext object</returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Property names arrive as paths such as "AlternativeTexts[3].AlternateText": the part
            // up to and including ']' locates the node, and the text after "]." is the member that
            // changed.
            if (managerType == typeof(StylePropertyChangedWeakEventManager))
            {
                PropertyChangedEventArgs args = e as PropertyChangedEventArgs;
                if (args.PropertyName.StartsWith(ALTERNATE_TEXT_COLLECTION))
                {
                    StyleNode updatedNode = _styleModel.GetStyleNode(args.PropertyName.Substring(0, args.PropertyName.IndexOf(']') + 1));
                    String propertyName = args.PropertyName.Substring(args.PropertyName.IndexOf("].") + 2);
                    switch (propertyName)
                    {
                        case ALTERNATE_TEXT:
                            // need to know the ISOGEN ID of the updated node.
                            // we'll either update the Text property, or both and HasText, text properties
                            if ((int)updatedNode[ISOGEN_TEXT_ID] == this.IsogenId)
                            {
                                RaisePropertyChanged(() => Text);
                            }
                            break;
                        case ISOGEN_TEXT_ID:
                            // the updated node's isogenId could have changed either from or to this AText's ISOGENID
                            // we need to update appropriately
                            if ((_styleNode != null) && ((int)_styleNode[ISOGEN_TEXT_ID] != this.IsogenId))
                            {
                                // this node can no longer be the AText for this object, reset, and raise HasText/Text changed
                                _styleNode = null;
                                RaisePropertyChanged(() => HasText);
                                RaisePropertyChanged(() => Text);
                            }
                            else if ((int)updatedNode[ISOGEN_TEXT_ID] == this.IsogenId)
                            {
                                // there may or may not have been an HasText changed
                                _styleNode = updatedNode;
                                RaisePropertyChanged(() => HasText);
                                RaisePropertyChanged(() => Text);
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Returning true tells the weak event manager the event was handled, even when the
                // change concerned another switch.
                return true;
            }
            if (managerType == typeof(System.Collections.Specialized.CollectionChangedEventManager))
            {
                System.Collections.Specialized.NotifyCollectionChangedEventArgs args = e as System.Collections.Specialized.NotifyCollectionChangedEventArgs;
                switch (args.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        // Only the first new or old item is inspected, which assumes entries are
                        // added and removed one at a time.
                        if ((int)((StyleNode)args.NewItems[0])[ISOGEN_TEXT_ID] == this.IsogenId)
                        {
                            _styleNode = (StyleNode)args.NewItems[0];
                            RaisePropertyChanged(() => HasText);
                            RaisePropertyChanged(() => Text);
                        }
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        if ((int)((StyleNode)args.OldItems[0])[ISOGEN_TEXT_ID] == this.IsogenId)
                        {
                            _styleNode = null;
                            RaisePropertyChanged(() => HasText);
                            RaisePropertyChanged(() => Text);
                        }
                        break;
                }
                return true;
            }
            return false;
        }
    }
}
