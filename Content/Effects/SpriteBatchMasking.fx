// SpriteBatch effect for masked, soft-bordered sprites (party HUD numbers, masked intro and
// credits splashes): the sprite times its colour, faded out over the outer tenth of each edge.
// Placeholder for the game's own effect, built by the GLSL stand-in (stubs/Pipeline). It has a
// pixel shader only, so SpriteBatch's own vertex shader places the sprite; SpriteBatch binds the
// sprite texture to slot 0, the first sampler declared.

texture SpriteTexture;

sampler SpriteSampler = sampler_state
{
    Texture = <SpriteTexture>;
};

float4 MaskPS(float4 colour : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float2 edge = min(texCoord, float2(1.0, 1.0) - texCoord);
    float fade = saturate(min(edge.x, edge.y) * 10.0);
    return tex2D(SpriteSampler, texCoord) * colour * fade;
}

technique Mask
{
    pass P0
    {
        PixelShader = compile ps_2_0 MaskPS();
    }
}
