/*
 * Declares a single text-conversion contract: Convert maps one string to another.
 */
using System;

namespace LanleTo.Core.Localization.Reducer
{
    public interface IConvCmd
    {
        String Convert(String text);
    }
}
