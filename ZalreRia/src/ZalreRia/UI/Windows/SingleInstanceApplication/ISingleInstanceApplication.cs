/*
 * Supplies the WPF Application and name the runner needs, plus its Start, Activate and Flush
 * hooks.
 */
using System;

namespace ZalreRia.UI.Windows.SingleInstanceApplication
{
    public interface ISingleInstanceApplication : IDisposable
    {
        System.Windows.Application Application { get; }

        string ApplicationName { get; }

        void Start();

        void Activate();

        void Flush();
    }
}
