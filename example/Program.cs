using System;
using System.IO;
using System.Linq;
using UnityEngine;

// The start as a player meets it: BepInEx loads the plug-in, the player takes up the pickaxe at a
// copper deposit and swings. Each line says what the player would see.
internal static class Program
{
    private static World _w;

    private static void Main()
    {
        string config = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
        Console.WriteLine("== O BepInEx carrega o plug-in; configuração em " + Path.Combine(config, "oreweakspots.cfg"));
        _w = new World(config);
        _w.Run(0.5f);

        Console.WriteLine("== Picareta na mão, mira no depósito de cobre e o primeiro golpe");
        _w.AimAt(World.Face);
        Blow("primeiro golpe (só marca o minério)", _w.Swing(_w.Copper.Damage, World.Face));
        _w.Run(3f);
        ShowSpots();

        Console.WriteLine("== Golpe num ponto fraco");
        Blow("golpe no ponto fraco", _w.Swing(_w.Copper.Damage, Spot()));
        Console.WriteLine("som tocado: " + (_w.LastSound()?.name ?? "nenhum"));
        // Past the 1.5 s in which a damage number near the crit still takes the crit's colour.
        _w.Run(2f);
        Blow("golpe longe dos pontos", _w.Swing(_w.Copper.Damage, _w.AwayFromSpots()));

        Console.WriteLine("== Golpes que o plug-in ignora");
        Blow("golpe de machado", _w.Swing(_w.Copper.Damage, Spot(), Skills.SkillType.Axes));
        Blow("golpe de outro personagem", _w.Swing(_w.Copper.Damage, Spot(), Skills.SkillType.Pickaxes, _w.Other));
        Blow("golpe na pedra comum", _w.Swing(_w.Stone.Damage, World.StoneFace));
        _w.Run(0.1f);

        Console.WriteLine("== Uma parte do depósito quebra");
        Vector3 spot = Spot();
        _w.Copper.transform.GetComponentsInChildren<BoxCollider>()[spot.x < 0f ? 0 : 1].gameObject.SetActive(false);
        Console.WriteLine("quebrou a parte sob o ponto " + spot);
        _w.Run(1f);
        ShowSpots();

        Console.WriteLine("== O jogador se afasta 12 m");
        _w.Player.transform.position = new Vector3(0f, 0f, -12f);
        _w.Run(0.5f);
        ShowSpots();
    }

    // The first open spot; with none open (the copper excluded, say) the aimed point.
    private static Vector3 Spot() => _w.Spots().DefaultIfEmpty(World.Face).First();

    private static void Blow(string what, HitData hit)
    {
        // World.Swing gives each blow 20 of its tool's damage and 5 blunt; the line shows what landed.
        string tool = hit.m_skill == Skills.SkillType.Pickaxes ? "picareta 20 → " + hit.m_damage.m_pickaxe : "corte 20 → " + hit.m_damage.m_chop;
        Console.WriteLine(what + ": dano de " + tool + ", contundente 5 → " + hit.m_damage.m_blunt
            + "; vida do cobre " + _w.Copper.m_health + ", da pedra " + _w.Stone.m_health);
        _w.Run(World.Frame);
    }

    private static void ShowSpots()
    {
        var spots = _w.Spots();
        Console.WriteLine(spots.Count == 0 ? "pontos fracos: nenhum" : "pontos fracos: " + string.Join(" ", spots.Select(s => s + (s.x < 0f ? " (parte esquerda)" : " (parte direita)"))));
    }
}
