/*
 * Button that carries one extra bindable string, Tag, which defaults to null and binds one way, so
 * a handler can read it from the sender.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace EvleLia.Controls;

public class CollectionButton : Button
{
    /// <summary>
    /// The registered name "Tag" matches the CLR property name, so change notifications for it
    /// report "Tag".
    /// </summary>
    public static readonly BindableProperty TagProperty =
    BindableProperty.Create("Tag", typeof(string), typeof(CollectionButton),
        default(string), BindingMode.OneWay);

    public string Tag
    {
        get { return (string)GetValue(TagProperty); }
        set { SetValue(TagProperty, value); }
    }
}
