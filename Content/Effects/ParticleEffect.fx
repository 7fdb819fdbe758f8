// 3D particles as the XNA Particles3D design draws them: each particle is four vertices (Corner
// -1/+1) that share its start Position, Velocity, Random values and start Time, animated wholly in
// the vertex shader and turned to face the camera in clip space. Placeholder for the game's own
// effect, built by the GLSL stand-in (stubs/Pipeline). Vertex: DrasaZo.ParticleVertex.
// Random: x stretches the lifetime (DurationRandomness), y picks the size, z the rotation speed,
// w the colour between MinColor and MaxColor; the per-particle Color multiplies the result.

float4x4 View;
float4x4 Projection;
float2 ViewportScale;
float CurrentTime;
float Duration = 1;
float DurationRandomness;
float3 Gravity;
float EndVelocity = 1;
float4 MinColor = float4(1, 1, 1, 1);
float4 MaxColor = float4(1, 1, 1, 1);
float2 RotateSpeed;
float2 StartSize = float2(1, 1);
float2 EndSize = float2(1, 1);

texture Texture;

sampler ParticleSampler = sampler_state
{
    Texture = <Texture>;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VSInput
{
    float2 Corner : POSITION0;
    float3 Position : POSITION1;
    float3 Velocity : NORMAL0;
    float4 Random : COLOR0;
    float Time : TEXCOORD0;
    float4 Color : COLOR1;
};

struct VSOutput
{
    float4 Position : POSITION0;
    float4 Color : COLOR0;
    float2 TextureCoordinate : TEXCOORD0;
};

// Start position, plus the travel of a speed easing from the start speed to EndVelocity times it
// over the lifetime, plus gravity; then into clip space.
float4 ParticlePosition(float3 position, float3 velocity, float age, float normalizedAge)
{
    float startVelocity = length(velocity);
    if (startVelocity > 0.0)
    {
        float endVelocity = startVelocity * EndVelocity;
        float travelled = startVelocity * normalizedAge + (endVelocity - startVelocity) * normalizedAge * normalizedAge / 2.0;
        position = position + velocity / startVelocity * travelled * Duration;
    }
    position = position + Gravity * age * normalizedAge;
    return mul(mul(float4(position, 1.0), View), Projection);
}

VSOutput ParticleVS(VSInput vin)
{
    VSOutput vout;
    float age = (CurrentTime - vin.Time) * (1.0 + vin.Random.x * DurationRandomness);
    float normalizedAge = saturate(age / Duration);
    vout.Position = ParticlePosition(vin.Position, vin.Velocity, age, normalizedAge);

    float startSize = lerp(StartSize.x, StartSize.y, vin.Random.y);
    float endSize = lerp(EndSize.x, EndSize.y, vin.Random.y);
    float size = lerp(startSize, endSize, normalizedAge) * Projection[1][1];

    float rotation = lerp(RotateSpeed.x, RotateSpeed.y, vin.Random.z) * age;
    float c = cos(rotation);
    float s = sin(rotation);
    float2 corner = float2(vin.Corner.x * c + vin.Corner.y * s, vin.Corner.y * c - vin.Corner.x * s);
    vout.Position.xy = vout.Position.xy + corner * size * ViewportScale;

    // Fades in quickly and out slowly; the factor makes the peak about 1.
    float4 colour = lerp(MinColor, MaxColor, vin.Random.w) * vin.Color;
    colour.a = colour.a * normalizedAge * (1.0 - normalizedAge) * (1.0 - normalizedAge) * 6.7;
    vout.Color = colour;
    vout.TextureCoordinate = (vin.Corner + float2(1.0, 1.0)) / 2.0;
    return vout;
}

float4 ParticlePS(VSOutput pin) : COLOR0
{
    return tex2D(ParticleSampler, pin.TextureCoordinate) * pin.Color;
}

technique Particles
{
    pass P0
    {
        VertexShader = compile vs_2_0 ParticleVS();
        PixelShader = compile ps_2_0 ParticlePS();
    }
}
