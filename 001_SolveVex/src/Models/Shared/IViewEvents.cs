/*
 * Declares one parameterless callback, OnViewLoaded. The interface has no access modifier, so it
 * is internal and only this assembly can implement it.
 */
namespace SolveVex.Models.Shared
{
    interface IViewEvents
    {
        void OnViewLoaded();
    }
}
