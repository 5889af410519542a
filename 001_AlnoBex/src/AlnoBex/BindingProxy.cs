/*
 * Freezable that holds one value in its Data dependency property, so that, declared as a resource,
 * it lets bindings reach a value from places outside the visual tree.
 */
using System.Windows;

namespace AlnoBex
{
    public class BindingProxy : Freezable
    {

        protected override Freezable CreateInstanceCore()
        {

            return new BindingProxy();

        }

        #region BindingProxy
        public object Data
        {

            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);

        }

        public static readonly DependencyProperty DataProperty =
 DependencyProperty.Register("Data", typeof(object),
     typeof(BindingProxy), new UIPropertyMetadata(null));
        #endregion
    }
}
