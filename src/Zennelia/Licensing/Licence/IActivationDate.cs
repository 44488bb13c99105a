/*
 * Activation date query; DateTime can't be null, so HasActivationDate reports separately whether a
 * date exists.
 */
using System;

namespace Zennelia.Licensing.Licence
{
    interface IActivationDate
    {
        bool HasActivationDate();
        DateTime GetActivationDate();
    }
}
