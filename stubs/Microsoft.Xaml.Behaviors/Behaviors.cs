// Stand-in for Microsoft.Xaml.Behaviors.Wpf (assembly Microsoft.Xaml.Behaviors), which is not served here:
// attachable behaviors (Behavior<T>), trigger actions (TargetedTriggerAction<T>) and the
// Interaction.Behaviors attached collection that attaches them to their element.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "i")]

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>An object that can be attached to one DependencyObject at a time.</summary>
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>
    /// Base of all behaviors: Attach stores the element and calls OnAttached, Detach calls
    /// OnDetaching and forgets it.
    /// </summary>
    public abstract class Behavior : Animatable, IAttachedObject
    {
        private readonly Type m_associatedType;
        private DependencyObject m_associatedObject;

        internal Behavior(Type associatedType)
        {
            m_associatedType = associatedType;
        }

        protected Type AssociatedType => m_associatedType;

        protected DependencyObject AssociatedObject
        {
            get
            {
                ReadPreamble();
                return m_associatedObject;
            }
        }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == m_associatedObject)
                return;
            if (m_associatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject != null && !m_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(
                    $"{GetType().Name} can only be attached to {m_associatedType.Name}, not to {dependencyObject.GetType().Name}.");

            WritePreamble();
            m_associatedObject = dependencyObject;
            WritePostscript();
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            m_associatedObject = null;
            WritePostscript();
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>A behavior for elements of type <typeparamref name="T"/>.</summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    /// <summary>
    /// The behaviors of one element; a behavior added while the collection has an owner is
    /// attached to it, a removed one is detached.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private DependencyObject m_owner;

        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal DependencyObject AssociatedObject => m_owner;

        internal void Attach(DependencyObject owner)
        {
            if (owner == m_owner)
                return;
            if (m_owner != null)
                throw new InvalidOperationException("The behavior collection is already attached.");
            m_owner = owner;
            foreach (Behavior behavior in this)
                behavior.Attach(owner);
        }

        internal void Detach()
        {
            foreach (Behavior behavior in this)
                behavior.Detach();
            m_owner = null;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (m_owner == null)
                return;
            if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            }
            if (e.NewItems != null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(m_owner);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    public abstract class TriggerAction : DependencyObject, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        /// <summary>Runs the action (called by the trigger that owns it).</summary>
        public void CallInvoke(object parameter) => Invoke(parameter);

        protected abstract void Invoke(object parameter);

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>An action on a target: TargetObject when set, else the element it is attached to.</summary>
    public abstract class TargetedTriggerAction<T> : TriggerAction where T : class
    {
        public static readonly DependencyProperty TargetObjectProperty =
            DependencyProperty.Register(nameof(TargetObject), typeof(object), typeof(TargetedTriggerAction<T>));

        public object TargetObject
        {
            get => GetValue(TargetObjectProperty) ?? AssociatedObject;
            set => SetValue(TargetObjectProperty, value);
        }

        protected T Target => TargetObject as T;
    }

    public class TriggerActionCollection : ObservableCollection<TriggerAction>
    {
    }


    /// <summary>Holds the attached Behaviors collection of an element.</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
            new FrameworkPropertyMetadata(null, OnBehaviorsChanged));

        /// <summary>Returns the element's behaviors, creating the collection on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        private static void OnBehaviorsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var oldCollection = (BehaviorCollection)args.OldValue;
            var newCollection = (BehaviorCollection)args.NewValue;
            if (oldCollection == newCollection)
                return;
            if (oldCollection != null && oldCollection.AssociatedObject != null)
                oldCollection.Detach();
            if (newCollection != null && obj != null)
                newCollection.Attach(obj);
        }
    }
}
