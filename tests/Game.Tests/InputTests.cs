/*
 * Reads GameInfo.gamemaster.input to check, frame by frame, how held and pressed keys turn into
 * movement and button states.
 */
using UnityEngine;
using Xunit;

public class InputTests
{
    [Fact]
    public void HoldingDMovesRightUntilReleased()
    {
        Game.Boot();
        Game.Frames(2);
        InputController input = GameInfo.gamemaster.input;
        Game.Frames(30, "d");
        Assert.Equal(new Vector2(1, 0), input.move);
        Assert.True(input.rightHold);
        // A single frame with nothing held clears move.
        Game.Frames(1);
        Assert.Equal(Vector2.zero, input.move);
    }

    [Fact]
    public void ConfirmPressIsOneFrameAndHoldLasts()
    {
        Game.Boot();
        Game.Frames(2);
        InputController input = GameInfo.gamemaster.input;
        Game.Frames(1, "enter");
        Assert.True(input.btnConfirm.press && input.btnConfirm.hold);
        Game.Frames(1, "enter");
        Assert.False(input.btnConfirm.press);
        Assert.True(input.btnConfirm.hold);
        // release is reported on the first frame after the key is let go.
        Game.Frames(1);
        Assert.True(input.btnConfirm.release);
    }
}
