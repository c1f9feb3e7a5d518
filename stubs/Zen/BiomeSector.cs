// Replacement for the Zen helper library, written from the mod's calls: the biome found at a point of the world.
using UnityEngine;

namespace Zen.Lib;

public readonly struct BiomeSector
{
    public Heightmap.Biome Biome { get; }
    public Vector3 Position { get; }

    public BiomeSector(Heightmap.Biome biome, Vector3 position)
    {
        Biome = biome;
        Position = position;
    }

    // The biome's translation token, e.g. "$biome_meadows", as the biome-found message takes it; localized on request.
    public string GetName(bool localize = false)
    {
        string token = "$biome_" + Biome.ToString().ToLowerInvariant();
        return localize ? token.Localize() : token;
    }

    public override string ToString() => $"{Biome} at ({Position.x:0}, {Position.z:0})";
}

public static class WorldGeneratorExt
{
    public static BiomeSector GetBiomeSector(this WorldGenerator generator, Vector3 position) =>
        new(generator.GetBiome(position), position);
}
