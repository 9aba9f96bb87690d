/*
 * Runs as a hidden, short-lived launcher: during window initialization it starts logging, applies
 * a loopback exemption, checks the signing certificate and signature of a driver executable in the
 * current directory, and launches that executable only if both checks pass, then closes.
 * Verification and launch errors are logged without stopping the close.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Quavilor.Network;
using Quavilor.Security;
using Quavilor.Foundation.Diagnostics;

namespace TorvaDor
{
    using System.Windows;    
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Resolved against the current working directory, not the executable's folder.
        /// </summary>
        private const string DriverFileName = "QUAVILOR_USB_Driver_for_Mobile_Phones.exe";
        private const string CertificateHashString = "1123394EA23F76BDBECD722BE21472F0878E245E";

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// All work happens here, so the window is never shown to the user.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            LogManager.Instance.Start("ValnoRiaConnectionManagerService_Channel");
            LogManager.Instance.Write("In");
            try
            {
                Hide();

                // The using block disposes the exemption object right after the call.
                using (LoopbackExemption _loopback = new LoopbackExemption())
                {
                    _loopback.SetLoopbackExemption("S-1-15-2-2600175893-783355150-721138849-3391371818-2667653740-3893828195-953040500");
                }

                string _driverExeFile = Directory.GetCurrentDirectory() + "\\" + DriverFileName;
                try
                {
                    // Throws if the file is missing or unsigned, and the inner catch logs that.
                    X509Certificate _cert = X509Certificate.CreateFromSignedFile(_driverExeFile);
                    // Both checks must pass, and && skips the signature check when the thumbprint
                    // differs.
                    if (_cert.GetCertHashString() == CertificateHashString && SignedFile.IsSignatureValid(_driverExeFile))
                    {
                        // StartInfo.FileName에 Default Directory를 적용한 경로를 지정하였지만 프로세스 시작에 실패한다.                      
                        Process _process = new Process()
                        {
                            StartInfo = 
                        {
                            WorkingDirectory = Directory.GetCurrentDirectory(),
                            FileName = DriverFileName
                        }
                        };
                        // The process is not awaited, so the window closes while it runs.
                        _process.Start();
                    }
                    else
                    {
                        LogManager.Instance.Write("Verify is failed.");
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.WriteException(ex);
                }
                
                base.OnInitialized(e);
                // Reached even when verification fails, because the inner catch handles those
                // errors.
                this.Close();
            }
            catch (Exception ex)
            {
                // If an earlier step throws, base.OnInitialized and Close are skipped.
                LogManager.Instance.WriteException(ex);
            }
        }
    }
}
