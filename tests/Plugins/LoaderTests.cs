/*
 * Starts plugin loading where no licence is accepted and checks that the outcome arrives through
 * ErrorInitialized rather than Initialized, carrying the core-loading message, with IsInitialized
 * false and every plugin list empty.
 */
using System;
using System.IO;
using System.Threading;
using GALRALIX.PluginManager;
using Model.Data;
using Xunit;

namespace BackEnd.Tests.Plugins
{
    public class LoaderTests
    {
        // ldr.dll (the stand-in) refuses every licence: the loader reports the failure and lists no plugin.
        [Fact]
        public void InitializeWithoutLicenceReportsErrorAndListsNoPlugin()
        {
            Loader loader = new Loader();
            string error = null;
            bool initialized = false;
            // The outcome is reported through callbacks, so both handlers set this event. The wait
            // ends on either result, and the 30-second limit turns a hang into a failed assertion.
            ManualResetEvent done = new ManualResetEvent(false);
            loader.PluginFound += info => { };
            loader.Initialized += () => { initialized = true; done.Set(); };
            loader.ErrorInitialized += message => { error = message; done.Set(); };

            loader.Initialize(ServiceEnum.Pda, Path.GetTempPath(), new System.Version(5, 1, 0, 7));

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.False(initialized);
            Assert.Equal("PDAConstructor.ctor.UnableLoadCore", error);
            Assert.False(loader.IsInitialized);
            Assert.Empty(loader.AcquisitionPlugins);
            Assert.Empty(loader.ImportPlugins);
            Assert.Empty(loader.SimClonerPlugins);


            // Dispose is called only after all checks pass.
            loader.Dispose();
        }
    }
}
