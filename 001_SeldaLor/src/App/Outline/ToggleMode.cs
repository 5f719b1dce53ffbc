/*
 * Three modes with values 0 to 2, so default(ToggleMode) is Disabled.
 */
namespace App.Outline
{
    enum ToggleMode
    {
        Disabled,
        Enabled,
        Toggled
    }
}
