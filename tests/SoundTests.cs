/*
 * Exercises how a crit picks its sound. A helper rebuilds the SFX folder beside the plugin
 * assembly, starts a world with or without the game clip, and sets the sound option and volume. It
 * then swings at a marked spot and reports the name of the last clip played. One test walks every
 * option through the cases where the folder or the game clip is missing, which fall back to the
 * mod's chime. The other checks that the folder is made on start, that wav and ogg files load,
 * that mp3 is ignored and that an unreadable file is logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using OreWeakSpots;
using UnityEngine;
using Xunit;

public class SoundTests : Harness
{
    /// <summary>
    /// The folder sits beside the plugin assembly, so emptying and refilling it changes what the
    /// next Start loads.
    /// </summary>
    private static readonly string Sfx = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "SFX");
    private const string Chime = "OreWeakSpots_Crit";
    private const string GameClip = "sfx_greydwarf_crit";

    // A mono 16-bit PCM WAV of a short tone.
    private static byte[] Wav()
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter b = new BinaryWriter(ms);
        // The RIFF size 36 + 200 and the data size assume 200 data bytes, which the 100 16-bit
        // samples below fill exactly.
        b.Write(Encoding.ASCII.GetBytes("RIFF")); b.Write(36 + 200); b.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        // The format chunk gives PCM, one channel and 22050 Hz. The byte rate is 44100 = 22050 × 2
        // bytes, the block align is 2 and the sample width is 16 bits.
        b.Write(16); b.Write((short)1); b.Write((short)1); b.Write(22050); b.Write(44100); b.Write((short)2); b.Write((short)16);
        b.Write(Encoding.ASCII.GetBytes("data")); b.Write(200);
        for (int i = 0; i < 100; i++) b.Write((short)(Math.Sin(i * 0.3) * 8000));
        return ms.ToArray();
    }

    // One Ogg page that holds a Vorbis identification header (stereo, 44100 Hz).
    private static byte[] Ogg()
    {
        // The page is a 27-byte header, then one lacing byte, then a 30-byte packet.
        byte[] page = new byte[27 + 1 + 30];
        Encoding.ASCII.GetBytes("OggS").CopyTo(page, 0);
        // The page has one segment, and the lacing byte at offset 27 gives its length of 30.
        page[26] = 1;
        page[27] = 30;
        Encoding.ASCII.GetBytes("\u0001vorbis").CopyTo(page, 28);
        // In the identification packet, byte 11 holds the channel count and bytes 12 to 15 hold
        // the sample rate.
        page[28 + 11] = 2;
        BitConverter.GetBytes(44100).CopyTo(page, 28 + 12);
        return page;
    }

    private static void SfxHolds(params (string Name, byte[] Data)[] files)
    {
        // Deleting first means each call leaves exactly the given files, and a call with none
        // leaves no folder at all.
        if (Directory.Exists(Sfx)) Directory.Delete(Sfx, true);
        if (files.Length == 0) return;
        Directory.CreateDirectory(Sfx);
        foreach (var f in files) File.WriteAllBytes(Path.Combine(Sfx, f.Name), f.Data);
    }

    // The clip that a real crit plays, or null for silence.
    private static string CritSound(CritSoundOption pick, bool file, bool game, float volume = 0.8f)
    {
        if (file) SfxHolds(("hand.wav", Wav()));
        else SfxHolds();
        // The game flag goes to Start, and the cases below show that it decides whether the game
        // clip is available.
        World w = Start(game);
        Plugin.CritSound.Value = pick;
        Plugin.SoundVolume.Value = volume;
        w.Swing(w.Copper.Damage, Mark(w)[0]);
        // A burst object must appear, which proves the swing really crit even when the result is
        // silence.
        Assert.Contains(Engine.GameObjects, g => g.name == "OreWeakSpots_Burst");
        return w.LastSound()?.name;
    }

    [Fact]
    public void EachChoicePlaysFromItsPoolElseTheChime()
    {
        Assert.Equal("hand", CritSound(CritSoundOption.Automatico, true, true));
        Assert.Equal(GameClip, CritSound(CritSoundOption.Automatico, false, true));
        Assert.Equal(Chime, CritSound(CritSoundOption.Automatico, false, false));
        Assert.Equal("hand", CritSound(CritSoundOption.Arquivo, true, true));
        Assert.Equal(Chime, CritSound(CritSoundOption.Arquivo, false, true));
        Assert.Equal(GameClip, CritSound(CritSoundOption.Jogo, true, true));
        Assert.Equal(Chime, CritSound(CritSoundOption.Jogo, true, false));
        Assert.Equal(Chime, CritSound(CritSoundOption.Mod, true, true));
        Assert.Null(CritSound(CritSoundOption.Nenhum, true, true));
        // A volume of zero gives no clip even though a file is present.
        Assert.Null(CritSound(CritSoundOption.Automatico, true, true, 0f));
        // This removes the folder so later tests start without one.
        SfxHolds();
    }

    [Fact]
    public void TheSfxFolderIsMadeAndItsSoundFilesLoaded()
    {
        SfxHolds();
        Start();
        Assert.True(Directory.Exists(Sfx));
        Assert.DoesNotContain("Som carregado", Log);

        // d.wav holds plain text and so cannot decode. c.mp3 carries valid wav bytes, which shows
        // that its extension alone keeps it out.
        SfxHolds(("a.wav", Wav()), ("b.ogg", Ogg()), ("c.mp3", Wav()), ("d.wav", Encoding.UTF8.GetBytes("só texto")));
        World w = Start();
        Plugin.CritSound.Value = CritSoundOption.Arquivo;
        w.Swing(w.Copper.Damage, Mark(w)[0]);
        SfxHolds();

        Assert.Contains("Som carregado: a.wav", Log);
        Assert.Contains("Som carregado: b.ogg", Log);
        Assert.DoesNotContain("c.mp3", Log);
        Assert.Contains("Não consegui carregar o som " + Path.Combine(Sfx, "d.wav"), Log);
        // Played clips are named by file name without the extension.
        Assert.Contains(w.LastSound().name, new[] { "a", "b" });
    }
}
