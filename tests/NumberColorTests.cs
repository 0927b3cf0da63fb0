/*
 * Checks that only a crit's damage number takes the chosen colour. The test marks a spot and crits
 * it with copper, then makes two plain hits: a stone hit inside the crit window but far from the
 * spot, and a copper hit made after the window has passed. Both plain hits must log white.
 */
using OreWeakSpots;
using UnityEngine;
using Xunit;

public class NumberColorTests : Harness
{
    [Theory]
    [InlineData(CritNumberColorOption.Amarelo, "amarelo")]
    [InlineData(CritNumberColorOption.Vermelho, "vermelho")]
    [InlineData(CritNumberColorOption.Normal, "branco")]
    public void TheCritsNumberShowsInTheChosenColour(CritNumberColorOption pick, string shown)
    {
        World w = Start();
        Plugin.CritNumberColor.Value = pick;
        Vector3 spot = Mark(w)[0];
        w.Swing(w.Copper.Damage, spot);
        // Within the crit's 1.5 s, but more than 4 m from it.
        Vector3 onStone = World.StoneFace;
        w.Swing(w.Stone.Damage, onStone);
        // Running 2 s lets the 1.5 s crit window lapse, so the last swing cannot count as part of
        // it.
        w.Run(2f);
        Vector3 away = w.AwayFromSpots();
        w.Swing(w.Copper.Damage, away);
        w.Run(World.Frame);

        // 45 is the crit's damage and 25 the plain damage, as the log lines show.
        Assert.Contains("] 45 em " + spot + ", " + shown, Log);
        Assert.Contains("] 25 em " + onStone + ", branco", Log);
        Assert.Contains("] 25 em " + away + ", branco", Log);
    }
}
