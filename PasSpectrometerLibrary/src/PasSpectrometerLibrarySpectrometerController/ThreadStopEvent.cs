/*
 * Declares ThreadStop, a delegate type taking no arguments and returning nothing.
 */
namespace PasSpectrometerLibrarySpectrometerController
{
    public delegate void ThreadStop();
}
