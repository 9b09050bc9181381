/*
 * Lists three back buffer sizes, Full, Half and Quarter, with values zero to two.
 */
using System;

namespace IxteTia.Escapement
{
    public enum BackBufferFormat
    {
        Full,
        Half,
        Quarter,
    }
}
