using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

using Pelrenor.PersonalISOGEN.ProjectManagerNet;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.Configuration;
using Pelrenor.PersonalISOGEN.ProjectManagerNet.StyleHandling;

namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    /// <summary>
    /// Represents a style collection as a tree node.
    /// </summary>
    public class StyleCollectionNode : StyleNode, IEnumerable<StyleNode>, INotifyCollectionChanged
    {
        /// <summary>
        /// Member nodes keyed by member index, so repeated lookups and enumeration return the same
        /// node instance until a Move, Remove, Replace or Reset clears the cache.
        /// </summary>
        protected Dictionary<int, StyleNode> _cachedCollectionNodes;

        /// <summary>
        /// Gets the associated <see cref="PropertyCollection"/> object.
        /// </summary>
        protected PropertyCollection Collection
        {
            get { return (PropertyCollection)_section; }
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="collection">The associated <see cref="PropertyCollection"/> object.</param>
        internal StyleCollectionNode(PropertyCollection collection)
            : base(collection)
        {
            _cachedCollectionNodes = new Dictionary<int, StyleNode>();
            // A weak event listener keeps the PropertyCollection from holding this node alive, so
            // a tree node that is no longer used can still be collected.
            CollectionChangedEventManager.AddListener(Collection, this);
        }

        /// <summary>
        /// The weak event manager keeps its own listener entry, so the finalizer removes it
        /// explicitly once this node is collected.
        /// </summary>
        ~StyleCollectionNode()
        {
            if (Collection != null)
            {
                // This is a hack to manually clear the weak reference event handling from the manager
                CollectionChangedEventManager.RemoveListener(Collection, this);
            }
        }

        /// <summary>
        /// Gets the style node of the collection member at a specified index.
        /// </summary>
        /// <param name="index">The index of collection member node to return.</param>
        public StyleNode this[int index]
        {
            get
            {
                try
                {
                    return GetCollectionNode(index);
                }
                catch (IndexOutOfRangeException)
                {
                    // The collection's index exception is rethrown as ArgumentOutOfRangeException,
                    // the type list indexers normally use.
                    throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        /// <summary>
        /// Gets the style node of the collection member at a specified index.
        /// </summary>
        /// <param name="index">The index of collection member node to return.</param>
        private StyleNode GetCollectionNode(int index)
        {
            // If the node is not already cached, we create it here.
            if (!_cachedCollectionNodes.ContainsKey(index))
            {
                var memberAt = Collection[index];
                _cachedCollectionNodes[index] = StyleNode.Create(memberAt);
            }
            return _cachedCollectionNodes[index];
        }

        /// <summary>
        /// Gets the style node of the property in the current collection member.
        /// </summary>
        /// <param name="member">The collection member to return the property from.</param>
        private StyleNode GetCollectionNode(PropertyCollectionMember member)
        {
            // If the node is not already cached, we create it here.
            if (!_cachedCollectionNodes.ContainsKey(member.Index))
            {
                _cachedCollectionNodes[member.Index] = StyleNode.Create(member);
            }
            return _cachedCollectionNodes[member.Index];
        }

        /// <summary>
        /// Returns the <see cref="StylePropertyDescriptor"/> of the named property.
        /// </summary>
        /// <param name="shortName">Identifies the named property using its ShortName</param>
        /// <returns>The <see cref="StylePropertyDescriptor"/> of the named property.</returns>
        public StylePropertyDescriptor GetMemberPropertyDescriptor(string shortName)
        {
            var config = _section.Configuration as StyleConfigurationSection;
            // Expects the section's configuration to be a StyleConfigurationSection. A shortName
            // that is not found gives null instead of an exception.
            var propertyElement = ((StyleConfigurationElement)config.Collections.Collection)[shortName];
            if (propertyElement != null)
            {
                return StylePropertyDescriptor.Create(_section, propertyElement);
            }
            return null;
        }

        public int Add()
        {
            return Collection.AddMemberToCollection();
        }

        public bool Remove(int index)
        {
            return Collection.RemoveMemberFromCollection(index);
        }

        public bool Remove(StyleNode memberNode)
        {
            var member = memberNode.Section as PropertyCollectionMember;
            // A member that is already removed, or a node that does not wrap a collection member,
            // gives false instead of removing whatever now sits at that index.
            return member != null && !member.HasBeenRemoved && Remove(member.Index);
        }

        private StyleCollectionDescriptor _descriptor;
        public IStyleElementDescriptor Descriptor
        {
            get
            {
                // The descriptor is built once and reused. While the section defines no collection
                // it stays null, so each call checks again.
                if (_descriptor != null)
                    return _descriptor;

                var styleSection = (StyleConfigurationSection)_section.Configuration;

                var collection = styleSection.Collections.Collection;
                if (collection != null)
                {
                    _descriptor = new StyleCollectionDescriptor(collection);
                }

                return _descriptor;
            }
        }

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        public IEnumerator<StyleNode> GetEnumerator()
        {
            if (Collection != null)
            {
                foreach (var memberNode in Collection)
                {
                    // Goes through the cache, so nodes given out by enumeration are the same
                    // instances the indexer returns.
                    yield return GetCollectionNode(memberNode);
                }
            }
            else
            {
                // With no collection, enumeration yields a single null entry, not an empty
                // sequence.
                yield return null;
            }
        }

        #region WeakEvent Support
        public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(CollectionChangedEventManager))
            {
                // The event is translated so listeners get StyleNode items instead of the
                // underlying PropertySection members.
                var args = (NotifyCollectionChangedEventArgs)e;
                NotifyCollectionChangedEventArgs nodeArgs;
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Move:
                        _cachedCollectionNodes.Clear();
                        // Moved positions shift the index keys of cached member nodes, so the
                        // whole cache is dropped and members are rebuilt on next access. The
                        // forwarded node is freshly created, not taken from the cache.
                        nodeArgs = new NotifyCollectionChangedEventArgs(args.Action, StyleNode.Create((PropertySection)args.NewItems[0]), args.NewStartingIndex, args.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Removal shifts every later index down by one, so cached nodes keyed by
                        // old indices would point at the wrong members; clearing the cache forces
                        // recreation.
                        _cachedCollectionNodes.Clear();
                        nodeArgs = new NotifyCollectionChangedEventArgs(args.Action, StyleNode.Create((PropertySection)args.OldItems[0]), args.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // The cached node at that index wraps the replaced member, so the cache is
                        // dropped; the forwarded event carries both the new and the old node.
                        _cachedCollectionNodes.Clear();
                        nodeArgs = new NotifyCollectionChangedEventArgs(args.Action, StyleNode.Create((PropertySection)args.NewItems[0]), StyleNode.Create((PropertySection)args.OldItems[0]), args.NewStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A reset carries no items; every cached node may be stale.
                        _cachedCollectionNodes.Clear();
                        nodeArgs = new NotifyCollectionChangedEventArgs(args.Action);
                        break;
                    case NotifyCollectionChangedAction.Add:
                    default:
                        // Add keeps the cache as it is.
                        nodeArgs = new NotifyCollectionChangedEventArgs(args.Action, StyleNode.Create((PropertySection)args.NewItems[0]), args.NewStartingIndex);
                        break;
                }
                RaiseCollectionChanged(nodeArgs);
                return true;
            }

            return base.ReceiveWeakEvent(managerType, sender, e);
        }
        #endregion

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }
        #endregion
    }
}
