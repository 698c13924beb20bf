/*
 * Drives the cart groups list view model the way its window would. A subclass answers the cart
 * dialog by naming a file and confirming. A group and a cart are made through the commands, and
 * confirming the list writes the cartwall file. A fresh manager then loads that file back.
 */
using Xunit;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Salamandra.ViewModel;

namespace Salamandra.Tests.VoiceOver;

public class CartwallGroupsListTests
{
    /// <summary>
    /// The cart window's part: the user names a file and confirms (the window closes with true).
    /// </summary>
    private class EditingCartwallList(CartwallManager manager, ApplicationSettings settings) : CartwallGroupsListViewModel(manager, settings)
    {
        protected override bool? ShowCartwallAudioDialog(CartwallAudioViewModel cartwallAudioViewModel)
        {
            // The saved cart is expected to take its name from this file name, without the
            // extension.
            cartwallAudioViewModel.CartwallAudio.Filename = "/jingles/Station ID.wav";
            cartwallAudioViewModel.RefreshAudioDuration();
            return true;
        }
    }

    [Fact]
    public void NewGroupAndCartConfirmedAreSavedToTheCartwallFile()
    {
        var settings = new ApplicationSettings();
        settings.CartwallSettings.CartwallFilename = Path.Combine(Services.ServicesTestFiles.NewTempFolder(), "carts.scar");
        var manager = new CartwallManager();
        var list = new EditingCartwallList(manager, settings);
        list.Loading();

        list.NewGroupCommand.Execute(null);
        list.NewCartwallAudioCommand.Execute(null);
        Assert.Empty(manager.Groups); // edited on copies until confirmed
        // Closing(true) is the confirm path: it must return true, and only then do the group and
        // cart reach the manager and the file named in the settings.
        Assert.True(list.Closing(true));

        var loaded = new CartwallManager();
        loaded.LoadFromFile(settings.CartwallSettings.CartwallFilename);
        var cart = loaded.Groups.Single().Audios.Single();
        Assert.Equal(("Station ID", "/jingles/Station ID.wav"), (cart.Name, cart.Filename));
    }
}
