/*
 * Tests the sweeper list view model. One test sorts by each column, with the direction flipping
 * when the same column is chosen again. The other edits a sweeper through the dialog; the edit
 * reaches the manager and the sweepers file only once the list closes confirmed. A helper builds a
 * manager from tuples, numbering ids from one in order and placing paths under fixed music and
 * jingle folders. A subclass answers the dialog in place of a window.
 */
using Xunit;
using Salamandra.Engine.Comparer;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Sweepers;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders.Sweepers;
using Salamandra.ViewModel;

namespace Salamandra.Tests.VoiceOver;

public class SweeperListTests
{
    /// <summary>
    /// The sweeper window's part: the user edits the copy and confirms (the window closes with true).
    /// </summary>
    private class EditingSweeperList(SweeperManager manager, ApplicationSettings settings) : SweeperListViewModel(manager, settings, null!)
    {
        protected override bool? ShowSweeperAudioDialog(SweeperAudioViewModel sweeperAudioViewModel)
        {
            // 42 seconds is the value the save test then looks for, both in the file and in the
            // manager.
            sweeperAudioViewModel.SweeperAudio.TargetPosInSeconds = 42;
            return true;
        }
    }

    private static SweeperManager Manager(params (string Target, string Audio, double Position)[] items)
    {
        var manager = new SweeperManager(new TrackBuilder());
        var id = 0;
        foreach (var (target, audio, position) in items)
        {
            var sweeper = new SweeperAudio { Id = ++id, TargetPath = $"/music/{target}", AudioPath = $"/jingles/{audio}", TargetPosInSeconds = position };
            // The friendly names are filled in from the new paths before the sweeper is added,
            // since the list shows and sorts by them.
            sweeper.UpdateTargetFriendlyName();
            sweeper.UpdateAudioPathFriendlyName();
            manager.Sweepers.Add(sweeper);
        }
        return manager;
    }

    [Fact]
    public void ListSortsByEachOfItsThreeColumnsAndReversesOnTheSameColumn()
    {
        var list = new SweeperListViewModel(Manager(("b.wav", "x.wav", 2), ("c.wav", "z.wav", 1), ("a.wav", "y.wav", 3)), new ApplicationSettings(), null!);
        var arrows = 0;
        list.RefreshListAdorners += () => arrows++;
        list.Loading();
        string SortBy(SweeperSortCriteria criteria)
        {
            list.SortSweepersCommand.Execute(criteria);
            return string.Join(",", list.Sweepers.Select(x => x.Id));
        }

        // Targets are b, c and a for ids 1, 2 and 3, so ascending by target gives 3,1,2; the same
        // column again reverses this to 2,1,3.
        Assert.Equal("3,1,2", SortBy(SweeperSortCriteria.TargetFile));
        Assert.Equal("2,1,3", SortBy(SweeperSortCriteria.TargetFile));
        Assert.Equal(SortDirection.Descending, list.SweeperSortDirection);
        // A new column sorts ascending again: audios x, z and y for ids 1, 2 and 3 give 1,3,2.
        Assert.Equal("1,3,2", SortBy(SweeperSortCriteria.AudioTrack));
        // Positions 2, 1 and 3 for ids 1, 2 and 3 ascend as 2,1,3.
        Assert.Equal("2,1,3", SortBy(SweeperSortCriteria.TargetPosition));
        Assert.Equal(SortDirection.Ascending, list.SweeperSortDirection);
        // RefreshListAdorners is raised once for each of the four sorts.
        Assert.Equal(4, arrows);
    }

    [Fact]
    public void SweeperEditedAndConfirmedIsSavedToTheSweepersFile()
    {
        var file = Path.Combine(Services.ServicesTestFiles.NewTempFolder(), "sweepers.json");
        var settings = new ApplicationSettings();
        settings.SweeperSettings.SweepersFilename = file;
        var manager = Manager(("a.wav", "x.wav", 1), ("b.wav", "y.wav", 2));
        var list = new EditingSweeperList(manager, settings);
        list.Loading();

        list.SelectedSweeper = list.Sweepers[1];
        list.EditSweeperCommand.Execute(null);
        Assert.Equal(2, manager.Sweepers[1].TargetPosInSeconds); // the list edits copies until confirmed
        Assert.True(list.Closing(true));

        // Reloading the file gives both sweepers in their order, with only the second changed to
        // 42.
        Assert.Equal(new[] { 1d, 42d }, new SweepersJsonLoader().Load(file).Select(x => x.TargetPosInSeconds));
        Assert.Equal(42, manager.Sweepers[1].TargetPosInSeconds);
    }
}
