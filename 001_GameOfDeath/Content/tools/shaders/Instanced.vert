// Voxel cube drawn once per instance. vs_v2 is the per-instance Vector4 (SEInstanceColoredLite):
// x = cell x | y<<8 | z<<16, y = RGB, z = emissive RGB, w = colour's top byte | alpha<<16.
uniform vec4 vs_uniforms_vec4[8]; // ViewProjection (transposed), AmbientLight, WhiteLight, LightDirection, LightDirection2
uniform vec4 posFixup;
attribute vec4 vs_v0; // Position
attribute vec4 vs_v1; // Normal
attribute vec4 vs_v2; // TextureCoordinate0, instance stream
varying vec4 vFrontColor;
vec3 unpack3(float v) { float h = floor(v / 65536.0); float m = floor((v - h * 65536.0) / 256.0); return vec3(h, m, v - h * 65536.0 - m * 256.0); }
void main()
{
	vec3 cell = unpack3(vs_v2.x).zyx;
	vec4 p = vec4(vs_v0.xyz + cell, 1.0);
	gl_Position = vec4(dot(p, vs_uniforms_vec4[0]), dot(p, vs_uniforms_vec4[1]), dot(p, vs_uniforms_vec4[2]), dot(p, vs_uniforms_vec4[3]));
	vec3 n = normalize(vs_v1.xyz);
	float diffuse = max(dot(n, -normalize(vs_uniforms_vec4[6].xyz)), 0.0) + max(dot(n, -normalize(vs_uniforms_vec4[7].xyz)), 0.0);
	vec3 light = vs_uniforms_vec4[4].rgb + vs_uniforms_vec4[5].rgb * diffuse;
	vec3 rgb = unpack3(vs_v2.y) / 255.0 * light + unpack3(vs_v2.z) / 255.0;
	vec3 w = unpack3(vs_v2.w);
	float a = clamp(w.z / 255.0 * w.x / 255.0, 0.0, 1.0);
	vFrontColor = vec4(clamp(rgb, 0.0, 1.0) * a, a); // premultiplied, drawn with BlendState.AlphaBlend
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
