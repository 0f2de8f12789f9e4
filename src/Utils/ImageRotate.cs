/*
 * Names two rotation directions; LEFT is the zero default value.
 */
namespace Branevan.Utils
{
    public enum ImageRotate
    {
        LEFT,
        RIGHT
    }
}
