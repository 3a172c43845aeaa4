/*
 * Callback interface through which implementers receive a changed application state.
 */
using UnityEngine;

namespace ObneTro.Miverel.Application.State
{
    public interface IApplicationStateObserver
    {
        void ApplicationStateChanged(MiverelApplication.State.ApplicationState applicationState);
    }
}
