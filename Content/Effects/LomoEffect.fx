// SpriteBatch effect for the lomo post filter (LomoFilter): the scene darkened by the vignetting
// map and speckled by the grain map, tiled Tile times across the screen and drifting by
// TileOffset. Placeholder for the game's own effect, built by the GLSL stand-in (stubs/Pipeline).
// It has a pixel shader only, so SpriteBatch's own vertex shader places the sprite; SpriteBatch
// binds the scene to slot 0, the first sampler declared.

float2 Tile = float2(1, 1);
float2 TileOffset;

texture SceneTexture;
texture GrainMap;
texture VignettingMap;

sampler SceneSampler = sampler_state
{
    Texture = <SceneTexture>;
};

sampler GrainSampler = sampler_state
{
    Texture = <GrainMap>;
    AddressU = Wrap;
    AddressV = Wrap;
};

sampler VignettingSampler = sampler_state
{
    Texture = <VignettingMap>;
    AddressU = Clamp;
    AddressV = Clamp;
};

float4 LomoPS(float4 colour : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 scene = tex2D(SceneSampler, texCoord) * colour;
    float grain = tex2D(GrainSampler, texCoord * Tile + TileOffset).r;
    float3 vignette = tex2D(VignettingSampler, texCoord).rgb;
    return float4(scene.rgb * vignette * (0.85 + 0.3 * grain), scene.a);
}

technique Lomo
{
    pass P0
    {
        PixelShader = compile ps_2_0 LomoPS();
    }
}
