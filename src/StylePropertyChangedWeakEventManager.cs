/*
 * Forwards IStyleModel.StylePropertyChanged events to IWeakEventListener objects through WPF's
 * weak event table, so a style model does not keep its listeners alive. Listeners register through
 * the static AddListener and RemoveListener, which go through the shared CurrentManager; the base
 * class then calls StartListening and StopListening for each source, and DeliverEvent passes each
 * event to ReceiveWeakEvent with this manager's type.
 */
namespace Pelrenor.PersonalISOGEN.ISOGENControlPanel.Models
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    public class StylePropertyChangedWeakEventManager : WeakEventManager
    {
        public static StylePropertyChangedWeakEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(StylePropertyChangedWeakEventManager);
                var currentManager = GetCurrentManager(managerType) as StylePropertyChangedWeakEventManager;
                // On first access, a manager is created and registered, so later calls reuse the
                // same instance.
                if (currentManager == null)
                {
                    currentManager = new StylePropertyChangedWeakEventManager();
                    SetCurrentManager(managerType, currentManager);
                }

                return currentManager;
            }
        }

        public static void AddListener(IStyleModel source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(IStyleModel source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        protected override void StartListening(object source)
        {
            ((IStyleModel)source).StylePropertyChanged += new PropertyChangedEventHandler(DeliverEvent);
        }

        protected override void StopListening(object source)
        {
            ((IStyleModel)source).StylePropertyChanged -= new PropertyChangedEventHandler(DeliverEvent);
        }
     }
}
