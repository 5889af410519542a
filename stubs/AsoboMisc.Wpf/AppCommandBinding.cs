// Replacement for AsoboMisc.AppCommandBinding (internal library): a CommandBinding on the
// AppCommands command of a given name, with sub-bindings for sub-menus, and the attached property
// Bindings that puts a node's bindings (children included) into the CommandBindings of the element
// showing the node.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AsoboMisc
{
    public class AppCommandBinding : CommandBinding
    {
        private readonly Predicate<object> _CanExecute;

        /// <param name="commandName">Name of the command in AppCommands.</param>
        /// <param name="executed">What the command does; null for a binding that only holds sub-bindings.</param>
        /// <param name="canExecute">Given the command parameter; null means always.</param>
        /// <param name="tag">Kept in Tag; its meaning in the original library is unknown.</param>
        public AppCommandBinding(string commandName, ExecutedRoutedEventHandler executed = null, Predicate<object> canExecute = null, object tag = null)
            : base(AppCommands.Instance.GetCommand(commandName))
        {
            Name = commandName;
            Tag = tag;
            _CanExecute = canExecute;
            if (executed != null)
            {
                Executed += executed;
            }
            CanExecute += OnCanExecute;
        }

        public string Name { get; }

        /// <summary>The command's text, for a menu item header.</summary>
        public string Text => ((RoutedUICommand)Command).Text;

        public object Tag { get; }

        /// <summary>Bindings shown as the sub-menu of this one.</summary>
        public ObservableCollection<AppCommandBinding> Children { get; } = new ObservableCollection<AppCommandBinding>();

        private void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _CanExecute == null || _CanExecute(e.Parameter);
            e.Handled = true;
        }

        #region Attached property Bindings

        public static readonly DependencyProperty BindingsProperty = DependencyProperty.RegisterAttached(
            "Bindings", typeof(IEnumerable<AppCommandBinding>), typeof(AppCommandBinding),
            new PropertyMetadata(null, OnBindingsChanged));

        private static readonly DependencyProperty AttachmentProperty = DependencyProperty.RegisterAttached(
            "Attachment", typeof(Attachment), typeof(AppCommandBinding));

        public static IEnumerable<AppCommandBinding> GetBindings(UIElement element)
        {
            return (IEnumerable<AppCommandBinding>)element.GetValue(BindingsProperty);
        }

        public static void SetBindings(UIElement element, IEnumerable<AppCommandBinding> value)
        {
            element.SetValue(BindingsProperty, value);
        }

        private static void OnBindingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
            {
                return;
            }
            ((Attachment)element.GetValue(AttachmentProperty))?.Detach();
            element.ClearValue(AttachmentProperty);
            if (e.NewValue is IEnumerable<AppCommandBinding> bindings)
            {
                element.SetValue(AttachmentProperty, new Attachment(element, bindings));
            }
        }

        /// <summary>
        /// Keeps an element's CommandBindings in step with one collection of bindings: what it added
        /// is removed before the current bindings and their children are added again.
        /// </summary>
        private sealed class Attachment
        {
            private readonly UIElement _Element;
            private readonly IEnumerable<AppCommandBinding> _Bindings;
            private readonly List<AppCommandBinding> _Added = new List<AppCommandBinding>();

            public Attachment(UIElement element, IEnumerable<AppCommandBinding> bindings)
            {
                _Element = element;
                _Bindings = bindings;
                if (bindings is INotifyCollectionChanged observable)
                {
                    // Weak, so a long-lived node does not keep the elements that showed it alive.
                    CollectionChangedEventManager.AddHandler(observable, Bindings_CollectionChanged);
                }
                Add();
            }

            public void Detach()
            {
                if (_Bindings is INotifyCollectionChanged observable)
                {
                    CollectionChangedEventManager.RemoveHandler(observable, Bindings_CollectionChanged);
                }
                Remove();
            }

            private void Bindings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                Remove();
                Add();
            }

            private void Add()
            {
                foreach (AppCommandBinding binding in WithChildren(_Bindings.ToList()))
                {
                    _Element.CommandBindings.Add(binding);
                    _Added.Add(binding);
                }
            }

            private void Remove()
            {
                foreach (AppCommandBinding binding in _Added)
                {
                    _Element.CommandBindings.Remove(binding);
                }
                _Added.Clear();
            }

            private static IEnumerable<AppCommandBinding> WithChildren(IEnumerable<AppCommandBinding> bindings)
            {
                foreach (AppCommandBinding binding in bindings)
                {
                    yield return binding;
                    foreach (AppCommandBinding child in WithChildren(binding.Children))
                    {
                        yield return child;
                    }
                }
            }
        }

        #endregion
    }
}
