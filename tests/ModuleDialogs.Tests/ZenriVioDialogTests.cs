/*
 * Tests that ZenriVio.PropertiesDialog loads its Caltetix category from the shared settings file,
 * writes the edited and unedited values back when its button1 is clicked, starts from fixed
 * defaults when the file has no such category, and puts the default back into a text box given a
 * value that is out of range.
 */
using System.Windows.Forms;
using Xunit;
using static ModuleDialogs.Tests.Settings;

namespace ModuleDialogs.Tests
{
    [Collection("CDRSettings")]
    public class ZenriVioDialogTests
    {
        const string Caltetix = "<category name='Software\\Schick Technologies, Inc.\\CDR\\Caltetix'>"
            + "<settings name='SettingsIncidentThreshold' type='ushort' value='500' /><settings name='SettingsIntegEndThreshold' type='ushort' value='450' />"
            + "<settings name='SettingsIntegTime' type='double' value='200' /><settings name='SettingsAcquisitionTime' type='double' value='2' />"
            + "<settings name='SettingsNumberOfAverage' type='ushort' value='5' /><settings name='SettingsContinuousCapture' type='int' value='1' />"
            + "<settings name='SettingsAutoContrast' type='bool' value='False' /></category>";

        [Fact]
        public void LoadsItsCategoryAndSavesIt()
        {
            // The using blocks dispose in reverse order, so the dialog is disposed before the
            // earlier settings file is restored.
            using(new Settings(Caltetix))
            using(var dialog = new ZenriVio.PropertiesDialog())
            {
                Assert.Equal("500", Find<TextBox>(dialog, "tboxIncidentThreshold").Text);
                Assert.Equal("5", Find<TextBox>(dialog, "tboxNumberOfAverage").Text);
                // A SettingsContinuousCapture value of 1 selects the continuous-capture radio
                // button.
                Assert.True(Find<RadioButton>(dialog, "rBtnContinuousCapture").Checked);
                Assert.False(Find<CheckBox>(dialog, "chboxAutoContrast").Checked);

                Find<TextBox>(dialog, "tboxIntegEndThreshold").Text = "600";
                // PerformClick raises Click only when the button can be selected, which needs the
                // form to be shown.
                dialog.Show();
                Find<Button>(dialog, "button1").PerformClick();

                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal("600", Value("Caltetix", "SettingsIntegEndThreshold"));
                // Values left unedited are written back as they were loaded; the bool setting is
                // stored as the text False.
                Assert.Equal("500", Value("Caltetix", "SettingsIncidentThreshold"));
                Assert.Equal("1", Value("Caltetix", "SettingsContinuousCapture"));
                Assert.Equal("False", Value("Caltetix", "SettingsAutoContrast"));
            }
        }

        [Fact]
        public void StartsFromDefaultsWithoutItsCategoryAndResetsOutOfRangeValues()
        {
            // An empty string leaves a file that holds only the root element, so none of the
            // dialog's settings can be found.
            using(new Settings(""))
            using(var dialog = new ZenriVio.PropertiesDialog())
            {
                Assert.Equal("440", Find<TextBox>(dialog, "tboxIncidentThreshold").Text);
                Assert.Equal("437", Find<TextBox>(dialog, "tboxIntegEndThreshold").Text);
                Assert.Equal("100", Find<TextBox>(dialog, "tboxIntegTime").Text);
                Assert.Equal("1", Find<TextBox>(dialog, "tboxAcquisitionTime").Text);
                Assert.Equal("3", Find<TextBox>(dialog, "tboxNumberOfAverage").Text);
                Assert.True(Find<RadioButton>(dialog, "rBtnOneTime").Checked);

                // Each out-of-range value is replaced as soon as it is set, as the assertions just
                // after it show: 1024 goes back to 440, 0 to 100 and 101 to 3.
                Find<TextBox>(dialog, "tboxIncidentThreshold").Text = "1024";
                Find<TextBox>(dialog, "tboxIntegTime").Text = "0";
                Find<TextBox>(dialog, "tboxNumberOfAverage").Text = "101";
                Assert.Equal("440", Find<TextBox>(dialog, "tboxIncidentThreshold").Text);
                Assert.Equal("100", Find<TextBox>(dialog, "tboxIntegTime").Text);
                Assert.Equal("3", Find<TextBox>(dialog, "tboxNumberOfAverage").Text);
            }
        }
    }
}
