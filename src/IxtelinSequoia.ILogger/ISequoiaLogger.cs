/*
 * Logging contract shared by the app's parts, with info, warning and error levels, some taking an
 * exception.
 */
using System;

namespace IxtelinSequoia.ILogger
{
    public interface ISequoiaLogger
    {
        void Info(string message);

        void Warn(Exception ex, string message);

        void Error(string message);

        void Error(Exception ex, string message);
    }
}
