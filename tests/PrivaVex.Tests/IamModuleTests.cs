using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IAM_API = MiteVio.IAM_API;
using Xunit;
using ZenviVo;
using Status = ZenviVo.TestModule.ImageStatus;

namespace PrivaVex.Tests
{
    // ZenviVo.IAM_Module as TestModule drives it (AutoAcquire on: Init, Show; AcquireImage: patient,
    // Update; GetImageStatus: getStatus), against the device stand-in stubs/ncihl-sdk. The SDK is
    // one session per process, so the tests of this class run one after the other.
    public class IamModuleTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "privavex-" + Guid.NewGuid().ToString("N")) + "/";
        readonly IAM_Module _module;

        public IamModuleTests()
        {
            _module = new IAM_Module(_dir);
        }

        public void Dispose()
        {
            IAM_API.NCI_CloseS(IAM_API.eNciCloseArg.nci_close_force);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SessionSendsPatientAndQueuesTheAcquiredImage()
        {
            Assert.True(_module.Init());
            Assert.True(_module.isOpened);
            IAM_Module.isReady = false;
            Assert.Equal(Status.AA_TRIGGERING, _module.getStatus());   // device connected
            Assert.True(IAM_Module.isReady);
            Assert.Equal(Status.AA_TRIGGERING, _module.getStatus());   // timeout: no event

            _module.SetPatientNameAndId("Remote Sensor", "111");
            Assert.True(_module.Update());

            Assert.True(_module.ShowAcquisitionDialog());
            Assert.Equal(Status.AA_IMAGE_AVAILABLE, _module.getStatus());
            var image = Assert.Single(_module.imagesQueue);
            Assert.Equal(IAM_API.eNciImageState.nci_image_intraoral, image.imageType);
            Assert.Equal(_dir, Path.GetDirectoryName(image.imageFilePath) + "/");
            Assert.True(File.Exists(image.imageFilePath));
            Assert.False(IAM_Module.isReady);

            Assert.True(_module.Uninit());
            Assert.False(_module.isOpened);
            Assert.Empty(_module.imagesQueue);
            Assert.Equal(Status.AA_NOT_READY, _module.getStatus());   // closed: the SDK call fails
            Assert.False(_module.Uninit());
        }

        [Fact]
        public void HiddenGuiEndsOneTakeOrIsShownAgain()
        {
            Assert.True(_module.Init());
            _module.getStatus();
            Assert.True(_module.ShowAcquisitionDialog());
            Assert.Equal(Status.AA_IMAGE_AVAILABLE, _module.getStatus());
            Assert.Equal(Status.AA_NO_AUTO_ACQUIRE, _module.getStatus(true));   // hidden, one take

            Assert.True(_module.ShowAcquisitionDialog());
            Assert.Equal(Status.AA_IMAGE_AVAILABLE, _module.getStatus());
            Assert.Equal(Status.AA_NOT_READY, _module.getStatus(false));   // hidden: shown again
            Assert.Equal(Status.AA_IMAGE_AVAILABLE, _module.getStatus());
            Assert.Equal(3, _module.imagesQueue.Count);
        }

        [Fact]
        public void RepeatedInitAndUpdateKeepOneTopmostPoller()
        {
            // No nci_hl process runs here, so each poller would wait for it for good. The MiteVio
            // copy adopts the session that this module opened.
            var px = new MiteVio.IAM_Module(_dir, NLog.LogManager.CreateNullLogger());
            int threads = Process.GetCurrentProcess().Threads.Count;
            for (int i = 0; i < 5; i++)
            {
                _module.Init();
                _module.Update();
                px.Init();
                px.Update();
            }
            Thread.Sleep(500);
            Assert.True(Process.GetCurrentProcess().Threads.Count - threads <= 6);
        }
    }
}
