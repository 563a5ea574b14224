/*
 * Event payload that carries no data of its own beyond EventArgs.
 */
using System;

namespace Landedor.ApiClient.Model
{
    public class SignificantTimeChangeEventArgs : EventArgs
    {
    }
}
