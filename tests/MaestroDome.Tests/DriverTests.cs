/*
 * Tests driver behaviour that needs no live Maestro: identity strings, the errors raised while not
 * connected, the setup dialog, and ASCOM registration. Each test gets a fresh Dome from
 * DomeTestBase, and no test here calls StartMaestro.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ASCOM;
using ASCOM.MaestroDome;
using Microsoft.Win32;
using Xunit;

namespace MaestroDome.Tests
{
    public class DriverTests : DomeTestBase
    {
        [Fact]
        public void Identity()
        {
            Assert.Equal("MaestroDome", dome.Name);
            Assert.Equal("Contoso dome control via Maestro", dome.Description);
            // DriverInfo must embed the DriverVersion text.
            Assert.Contains(dome.DriverVersion, dome.DriverInfo);
            Assert.Equal(2, dome.InterfaceVersion);
            Assert.Empty(dome.SupportedActions);
        }

        [Fact]
        public void NotConnected_MembersThrowAndConnectFailsWithoutMaestro()
        {
            // With no server started, member reads throw NotConnectedException, and a connect
            // attempt fails with that same type.
            Assert.Throws<NotConnectedException>(() => dome.Azimuth);
            Assert.Throws<NotConnectedException>(() => dome.Connected = true);
            Assert.False(dome.Connected);
        }

        [Fact]
        public void SetupDialog_ShowsVersionAndImageAndClosesWithOK()
        {
            SetupDialogForm shown = null;
            string versionText = null;
            bool imageLoaded = false;
            // Held in a variable so the handler can unsubscribe itself.
            EventHandler pressOK = null;
            pressOK = (sender, e) =>
            {
                // Idle can fire before the dialog is open. Returning early waits for a later Idle
                // event.
                shown = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault();
                if (shown == null)
                    return;
                // Removed first so that later idle events do not click again.
                Application.Idle -= pressOK;
                // Controls are read by name before the click closes the form.
                versionText = shown.Controls["labelDriverVersion"].Text;
                imageLoaded = ((PictureBox)shown.Controls["picASCOM"]).Image != null;
                ((Button)shown.Controls["cmdOK"]).PerformClick();
            };
            Application.Idle += pressOK;
            // Returns only after the Idle handler has pressed OK, so the values it captured are
            // set before the asserts below.
            dome.SetupDialog();

            Assert.Equal("Driver version: " + dome.DriverVersion, versionText);
            Assert.True(imageLoaded);
            Assert.Equal(DialogResult.OK, shown.DialogResult);
        }

        [Fact]
        public void Registration_RegisterAndUnregister()
        {
            const string key = @"Software\ASCOM\Dome Drivers\ASCOM.MaestroDome.Dome";
            Dome.RegisterASCOM(typeof(Dome));
            // Registration writes under HKEY_CURRENT_USER, and the key's default value holds the
            // driver description.
            using (RegistryKey registered = Registry.CurrentUser.OpenSubKey(key))
                Assert.Equal("Contoso dome control via Maestro", registered.GetValue(""));

            Dome.UnregisterASCOM(typeof(Dome));
            // Unregistering removes the whole key.
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
        }
    }
}
