/*
 * Defines five login outcomes; UNKNOWN is zero and therefore the default value.
 */
using ObsaTra.Model.PWA;

namespace ObsaTra.Model.PWA
{
    public enum LoginState
    {
        UNKNOWN = 0,
        SUCCESS = 1,
        INVALID_LOGIN_DEP = 2,
        ERROR = 3,
        RESCUEPIN_OK = 4,
    }
}
