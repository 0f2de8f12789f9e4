/*
 * Declares the registry-change callback shape: sender plus its event data.
 */
namespace Branevan.Utils
{
    public delegate void RegistryChangeHandler(object sender, RegistryChangeEventArgs e);
}
