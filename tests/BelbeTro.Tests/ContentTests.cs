/*
 * Loads the game's built content through one shared graphics device and checks it against what the
 * game code indexes. Textures and fonts are checked by every spelling listed. Models are checked
 * for Z-up height, vertex layout and winding. Sprite sheets are checked for in-bounds,
 * non-overlapping rectangles, and the track list for its sizes, unique prefixes and unlock rules.
 * xUnit builds ContentDevice once for every class in the "Device" collection and disposes it after
 * all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrasaZo;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

/// <summary>
/// The device of the one Game of the test run (under Xvfb), and a root-less ContentManager, as every screen
/// of the game has. One device only: several OpenGL devices in one process get in each other's way.
/// </summary>
public sealed class ContentDevice : IDisposable
{
    /// <summary>
    /// Taken from GameRunner, so every fixture draws on the same Game and device.
    /// </summary>
    public readonly Game Game = GameRunner.Game;
    public readonly ContentManager Content;

    public ContentDevice()
    {
        // No root directory: every asset name here carries its own "Content" prefix, with either
        // separator.
        Content = new ContentManager(Game.Services);
    }

    public GraphicsDevice Device { get { return Game.GraphicsDevice; } }

    public void Dispose()
    {
        // The Game stays: disposing one shuts OpenAL down for the rest of the test run.
        Content.Dispose();
    }
}

/// <summary>
/// The test classes that share one ContentDevice: one Game for all of them.
/// </summary>
[CollectionDefinition("Device")]
public class DeviceCollection : ICollectionFixture<ContentDevice>
{
}

[Collection("Device")]
public class ContentTests
{
    private readonly ContentDevice _d;

    public ContentTests(ContentDevice d)
    {
        _d = d;
    }

    // Model collections as the game builds them: folder and type count.
    private static readonly (string Dir, int Count)[] Collections =
    {
        ("Content\\Enemies", 8), ("Content\\collectibles", 3), ("Content\\Boom", 1), ("Content\\PlayerItems", 8),
        (@"Content\PlayerDecoration", 7), ("Content\\TransparentDecoration", 2), ("Content\\Shadows", 5),
        ("Content\\Floor", 15), (@"Content\Heads", 8), ("Content\\Fighters", 3), ("Content\\bullets", 5), ("Content\\Wheels", 1)
    };

    [Fact]
    public void StartUpAndMenuTexturesAndFontsLoad()
    {
        // Names keep the separators and folder capitalisation they are listed with, so each
        // spelling must resolve on its own.
        var names = new List<string>
        {
            "Content/Img/blank", "Content/Img/MenuUnderline", "Content/Img/MenuArrow", "Content/Img/Galdalor",
            "Content/Img/Feedback", "Content/Img/VersionWarning", "Content\\Img\\Toon", "Content\\Img\\background",
            "Content\\Img\\AwardBronze", "Content\\Img\\AwardSilver", "Content\\Img\\AwardGold", "Content\\Img\\TrialStamp",
            "Content\\Img\\TrialLock", "Content\\Img\\CC250", "Content\\Img\\CC500", "Content\\Img\\CC1000",
            "Content/Img/PlayerColour", "Content\\Instruct\\0-0", "Content/PlayerSelect/HasControl",
            "Content/Misc/RoundResultsTable", "Content/Img/ResultLine", "Content/Img/GrainTex", @"Content\Img\Filter",
            @"Content\BackGrounds\skid", @"Content\Backgrounds\OilSplat", @"Content\Backgrounds\RacingLine",
            @"Content\BackGrounds\skidTex", @"Content\BackGrounds\TrackMarker", @"Content\BackGrounds\TruffleHunterTrackMarker",
            @"Content\BackGrounds\DefaultShadowTex", @"Content\BackGrounds\DecorationEditTex", "Content\\Misc\\SunTex",
            "Content\\Misc\\SunRayTex", "Content/PlayerSelect/Background", "Content/PlayerSelect/Plug",
            "Content/PlayerSelect/Press", "Content/Fighters/PodiumTex", "Content/DefaultModelTex", "Content\\Img\\Title",
            "Content\\Img\\Streak", "Content\\Img\\Star", "Content\\Img\\Checker", "Content\\Img\\HorizontalBar",
            "Content\\Img\\PlayerSelectInstruction", "Content\\Img\\DictionaryTerm", "Content/Img/VolumeBack",
            "Content/Img/VolumeKnob", "Content/Img/OverscanArrow", "Content\\Img\\gradient",
            "Content/Img/Count1", "Content/Img/Count2", "Content/Img/Count3", "Content/Img/CountGo", "Content/Img/Heart"
        };
        // Numbered series: credits 0 to 13, splashes 0Splash to 8Splash, WTA0 to WTA3 and
        // instruction pages 0-0 to 7-0.
        for (int i = 0; i < 14; i++) names.Add("Content/Credits/" + i);
        for (int i = 0; i < 9; i++) names.Add("Content\\Fighters\\" + i + "Splash");
        for (int i = 0; i < 4; i++) names.Add("Content/Img/WTA" + i);
        for (int i = 0; i < 8; i++) names.Add("Content/Instruct/" + i + "-0");
        foreach (string name in names)
            Assert.True(_d.Content.Load<Texture2D>(name).Width > 0, name);

        Texture2D galdalor = _d.Content.Load<Texture2D>("Content/Img/Galdalor");
        // Besides loading, a few textures must have the sizes the drawing code is written for: a
        // square Galdalor, a 128 wide skid, a 70 high result line and a portrait splash.
        Assert.Equal(galdalor.Width, galdalor.Height);
        Assert.Equal(128, _d.Content.Load<Texture2D>(@"Content\BackGrounds\skid").Width);
        Assert.Equal(70, _d.Content.Load<Texture2D>("Content/Img/ResultLine").Height);
        Texture2D splash = _d.Content.Load<Texture2D>("Content\\Fighters\\0Splash");
        Assert.True(splash.Height > splash.Width);

        // The game's own loaders.
        new PartyHUD(_d.Device).LoadContent(_d.Content);
        new Shop().LoadContent(_d.Content);

        // Particle systems load bare names from a "Content" root.
        using (var particles = new ContentManager(_d.Game.Services, "Content"))
        {
            // These bare names resolve under the second manager's "Content" root; the using block
            // disposes that manager and what it loaded.
            foreach (string name in new[] { "star", "cash", "Random", "dirt", "spark", "blacksmoke", "roadsmoke", "explosion", "fire", "smoke", "infected" })
                particles.Load<Texture2D>(name);
        }

        foreach (string name in new[] { "Content/menufont", "Content/smallfont", "Content/LapTimeFont", "Content/backfont" })
        {
            SpriteFont font = _d.Content.Load<SpriteFont>(name);
            // Every printable ASCII character, space to tilde, must be in each font.
            for (char ch = ' '; ch <= '~'; ch++)
                Assert.Contains(ch, font.Characters);
            Assert.NotNull(font.DefaultCharacter);
            // The accented letter may lie outside the font; with a DefaultCharacter set,
            // MeasureString uses it instead of throwing.
            Assert.True(font.MeasureString("Player\u00e9").X > 0, name);
        }
        Assert.True(_d.Content.Load<SpriteFont>("Content/menufont").LineSpacing > _d.Content.Load<SpriteFont>("Content/smallfont").LineSpacing);
    }

    [Fact]
    public void ModelsLoadZUpWithPositionNormalTextureFacingOutwards()
    {
        var names = new List<string>
        {
            @"Content\Backgrounds\OilModel", @"Content\BackGrounds\0", @"Content\BackGrounds\WallModel",
            @"Content\BackGrounds\WallInnerModel", @"Content\BackGrounds\DefaultShadow", "Content\\Misc\\SunModel",
            "Content\\Misc\\SunRayModel", "Content/Fighters/Podium", "Content/Fighters/DancingBody", "Content/Fighters/DancingCrutch",
            "Content/Fighters/DancingArmL", "Content/Fighters/DancingArmR", "Content/Fighters/DancingLeg",
            "Content/Fighters/DancingFoot", @"Content\DefaultModel"
        };
        // For each collection the picker texture "Select", and for each type index i the texture
        // "iTex" and the model "i", which is queued with the other models.
        foreach (var c in Collections)
        {
            // The collections fall back silently, so each model, texture and picker must load by its own name.
            _d.Content.Load<Texture2D>(c.Dir + "\\Select");
            for (int i = 0; i < c.Count; i++)
            {
                names.Add(c.Dir + "\\" + i);
                _d.Content.Load<Texture2D>(c.Dir + "\\" + i + "Tex");
            }
        }

        foreach (string name in names)
        {
            Model model = _d.Content.Load<Model>(name);
            // The top of each mesh's bounding sphere along Z gives the model's height; it must be
            // above 0, and below 3 or, for the level ground and walls, below 200.
            float height = model.Meshes.Max(m => m.BoundingSphere.Center.Z + m.BoundingSphere.Radius);
            // Karts and props stand a few units high; only the level ground and its walls span the 200-unit world.
            bool levelSized = name == @"Content\BackGrounds\0" || name.Contains("Wall");
            Assert.True(height > 0 && height < (levelSized ? 200 : 3), name);

            // Only the first part of the first mesh is checked for vertex layout and winding.
            ModelMeshPart part = model.Meshes[0].MeshParts[0];
            VertexElement[] elements = part.VertexBuffer.VertexDeclaration.GetVertexElements();
            Assert.Contains(elements, e => e.VertexElementUsage == VertexElementUsage.Position);
            Assert.Contains(elements, e => e.VertexElementUsage == VertexElementUsage.Normal);
            Assert.Contains(elements, e => e.VertexElementUsage == VertexElementUsage.TextureCoordinate && e.UsageIndex == 0);

            // Front faces are clockwise as seen from outside: each triangle turns against its vertex normal.
            var vertices = new VertexPositionNormalTexture[part.VertexBuffer.VertexCount];
            part.VertexBuffer.GetData(vertices);
            var indices = new ushort[part.PrimitiveCount * 3];
            // The offset is in bytes, two per 16-bit index, so StartIndex 30 reads from byte 60;
            // PrimitiveCount * 3 indices follow.
            part.IndexBuffer.GetData(part.StartIndex * 2, indices, 0, indices.Length);
            for (int t = 0; t < indices.Length; t += 3)
            {
                // VertexOffset is added to each index, as a draw call adds its base vertex.
                VertexPositionNormalTexture a = vertices[part.VertexOffset + indices[t]];
                Vector3 b = vertices[part.VertexOffset + indices[t + 1]].Position, c = vertices[part.VertexOffset + indices[t + 2]].Position;
                // Edges from a to b along +X and from a to c along +Y give a cross product along
                // +Z; with a normal along +Z the dot product is positive and the assertion fails.
                Assert.True(Vector3.Dot(Vector3.Cross(b - a.Position, c - a.Position), a.Normal) < 0, name);
            }
        }
    }

    [Fact]
    public void SpriteSheetsHoldEverySpriteTheGameIndexes()
    {
        var menu = new MenuGraphics();
        menu.Load(_d.Content);
        // Every MenuGraphic value is used as a sprite index into the menu sheet.
        AssertSprites(menu.Textures, Enum.GetValues(typeof(MenuGraphic)).Cast<int>());

        var billboards = new Billboards(_d.Device);
        billboards.LoadContent(_d.Content);
        // Billboard sprites are every BillBoardFrame value plus each ControlHint value offset from
        // Up_Arrow, so hint 2 maps to (int)Up_Arrow + 2.
        var frames = Enum.GetValues(typeof(BillBoardFrame)).Cast<int>()
            .Concat(Enum.GetValues(typeof(ControlHint)).Cast<int>().Select(h => (int)BillBoardFrame.Up_Arrow + h));
        AssertSprites(billboards._sprites, frames);

        // The awards sheet is indexed 0 to 5.
        AssertSprites(_d.Content.Load<SpriteSheet>("Content\\Awards\\Awards"), Enumerable.Range(0, 6));
    }

    /// <summary>
    /// Each distinct index must have a non-empty rectangle inside the texture that overlaps no
    /// earlier one; Distinct keeps an index listed twice from failing against its own rectangle.
    /// </summary>
    private static void AssertSprites(SpriteSheet sheet, IEnumerable<int> indices)
    {
        var bounds = new Rectangle(0, 0, sheet.Texture.Width, sheet.Texture.Height);
        var seen = new List<Rectangle>();
        foreach (int i in indices.Distinct())
        {
            Rectangle r = sheet.SourceRectangle(i);
            Assert.True(r.Width > 0 && r.Height > 0 && bounds.Contains(r), "sprite " + i);
            // Rectangle.Intersects needs a strict overlap, so sprites that only share an edge
            // pass.
            Assert.DoesNotContain(seen, s => s.Intersects(r));
            seen.Add(r);
        }
    }

    [Fact]
    public void TrackListServesEveryMenuAndUnlocksEveryCup()
    {
        var options = new GameOptions();
        options.LoadContent(_d.Content);
        TrackMappings tracks = options.Tracks;

        // Start-up loads the first track of the first cup; a series cycles a cup's tracks.
        Assert.NotEmpty(tracks.RaceCups[0].Tracks);
        // Each cup has more than one track, three awards (one per class) and a name.
        Assert.All(tracks.RaceCups, cup => Assert.True(cup.Tracks.Count > 1 && cup.Awards.Length == 3 && cup.Name != null));
        // The battle menu wraps its index at 2, the drag mode takes the first drag track.
        Assert.Equal(3, tracks.BattleTracks.Tracks.Count);
        Assert.NotEmpty(tracks.DragTracks.Tracks);

        var all = tracks.RaceCups.SelectMany(c => c.Tracks).Concat(tracks.BattleTracks.Tracks).Concat(tracks.DragTracks.Tracks).ToList();
        // Prefixes are joined into asset and file paths, as the texture names below show, so only
        // letters and digits are allowed.
        Assert.All(all, t => Assert.Matches("^[A-Za-z0-9]+$", t.FilePrefix));
        Assert.All(all, t => Assert.False(string.IsNullOrEmpty(t.Name)));
        // Prefixes must be unique across cups, battle and drag tracks.
        Assert.Equal(all.Count, all.Select(t => t.FilePrefix).Distinct().Count());

        // One menu texture per cup, named by cup index.
        for (int i = 0; i < tracks.RaceCups.Count; i++)
            _d.Content.Load<Texture2D>("Content\\Menu\\Cup" + i);
        foreach (Track track in tracks.BattleTracks.Tracks)
            _d.Content.Load<Texture2D>("Content\\BackGrounds\\" + track.FilePrefix + "Tex");

        // Nothing won: only the first cup at 250cc is open.
        Assert.False(options.AwardLocked(0, 0));
        Assert.True(options.AwardLocked(1, 0));
        Assert.True(options.CCLocked(1));
        // Every cup at every class opens once all other awards are won.
        for (int cup = 0; cup < tracks.RaceCups.Count; cup++)
        {
            for (int cc = 0; cc < 3; cc++)
            {
                // Each pass sets every award to Gold, then clears only the cup and class under
                // test, so that award is the only one not won.
                foreach (Cup c in tracks.RaceCups)
                    for (int k = 0; k < 3; k++)
                        c.Awards[k] = Award.Gold;
                tracks.RaceCups[cup].Awards[cc] = Award.None;
                Assert.False(options.AwardLocked(cup, cc), "cup " + cup + " at class " + cc);
                Assert.False(options.CCLocked(cc));
            }
        }
    }
}
