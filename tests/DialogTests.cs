/*
 * Drives DialogManager dialogs on a bare canvas. Each CreateDialog call adds a child under the
 * given parent; the first is shown and later ones wait inactive. Each AdvanceText call turns a
 * page, or on the last page destroys the dialog and shows the next one. Text is wrapped word by
 * word, each word led by a space, three lines to a page. In a game scene, open dialogs keep the
 * stage's DragonBonesManager disabled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DialogTests : EngineTest
{
    const string Story = "You’ve broken free from human captivity! Time to rescue your fellow aliens And fight your way out! Break out your allies and fight your way to freedom!";

    /// <summary>
    /// Lists the direct children in sibling order. A closed dialog drops out of this list, so index
    /// 0 is the open one after a close.
    /// </summary>
    static GameObject[] Dialogs(GameObject parent) { return parent.transform.Cast<Transform>().Select(t => t.gameObject).ToArray(); }

    static string Shown(GameObject dialog) { return dialog.transform.Find("Box/Text").GetComponent<Text>().text; }

    static void Advance(GameObject dialog)
    {
        dialog.GetComponent<DialogBoxHandler>().AdvanceText();
        // The 0.2 s run lets the page turn or the close take effect before anything is read.
        EngineHost.Run(0.2f);
    }

    [Fact]
    public void AStoryDialogPagesItsMessageClosesAndShowsTheNextOne()
    {
        GameObject map = new GameObject("Canvas", typeof(RectTransform));
        DialogManager.Instance.CreateDialog(map, "UI/Dialog/alienguy_ex1", Story);
        DialogManager.Instance.CreateDialog(map, "UI/Dialog/alienguy_ex2", "Break out your allies and fight your way to freedom!");
        EngineHost.Run(0.2f);
        GameObject first = Dialogs(map)[0], second = Dialogs(map)[1];
        Assert.True(first.activeSelf);
        Assert.False(second.activeSelf);
        Assert.Equal(Vector3.one, first.transform.Find("Box").localScale);
        Assert.Equal(" You’ve broken free from human captivity!\n Time to rescue your fellow aliens And fight\n your way out! Break out your allies and", Shown(first));

        Advance(first);
        Assert.Equal(" fight your way to freedom!\n", Shown(first));
        Assert.True(first.activeSelf);
        Advance(first);
        // Advancing past the last page destroys the first dialog; a destroyed object converts to
        // false. The second dialog is then DialogStack's only entry and is active.
        Assert.False(first);
        Assert.Same(second, DialogManager.Instance.DialogStack.Single());
        Assert.True(second.activeSelf);
        Assert.Equal(" Break out your allies and fight your way to\n freedom!\n", Shown(second));

        Advance(second);
        Assert.False(second);
        Assert.Empty(DialogManager.Instance.DialogStack);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void InAGameSceneDialogsPauseTheStageUntilTheLastOneCloses()
    {
        GameObject canvas = new GameObject("CanvasUI", typeof(RectTransform), typeof(GamePauseHandler));
        canvas.GetComponent<GamePauseHandler>().enabled = false; // its Start wants the whole game UI; pausing does not
        DragonBonesManager clock = new GameObject("GameStage").AddComponent<DragonBonesManager>();
        DialogManager.Instance.CreateDialog(canvas, "UI/Dialog/alienguy_ex3", "One.");
        DialogManager.Instance.CreateDialog(canvas, "UI/Dialog/alienguy_ex4", "Two.");
        EngineHost.Run(0.2f);
        // With two dialogs open the GameStage clock is disabled. It comes back on only after the
        // second one closes.
        Assert.False(clock.enabled);

        Advance(Dialogs(canvas)[0]);
        Assert.False(clock.enabled);
        Assert.Equal(" Two.\n", Shown(Dialogs(canvas)[0]));
        Advance(Dialogs(canvas)[0]);
        Assert.True(clock.enabled);
        Assert.Empty(Dialogs(canvas));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void LinesHoldUpTo45CharactersAndPagesThreeLines()
    {
        GameObject map = new GameObject("Canvas", typeof(RectTransform));
        // line is five groups of " abcdefgh", 5 × 9 = 45 characters, the width a full line of
        // these words reaches.
        string word = "abcdefgh", line = string.Concat(Enumerable.Repeat(" " + word, 5)), longWord = new string('x', 45);
        DialogManager.Instance.CreateDialog(map, "UI/Dialog/alienguy_ex5", string.Join(" ", Enumerable.Repeat(word, 16)) + " " + longWord + " end");
        EngineHost.Step(0.02f);
        GameObject dialog = Dialogs(map)[0];
        Assert.Equal(45, line.Length);
        // The first 15 words fill three 45-character lines, one page. The 16th word, the 45-x word
        // on a line of its own, and "end" make up the three lines of the second page.
        Assert.Equal(line + "\n" + line + "\n" + line, Shown(dialog));
        Advance(dialog);
        Assert.Equal(" " + word + "\n " + longWord + "\n end", Shown(dialog));
    }
}
