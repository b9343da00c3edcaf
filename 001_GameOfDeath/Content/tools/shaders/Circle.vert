// HUD ring: the quad's positions are already in clip space; TEXCOORD0 runs 0..1 across it.
uniform vec4 posFixup;
attribute vec4 vs_v0; // Position
attribute vec4 vs_v1; // TextureCoordinate0
varying vec4 vTexCoord0;
void main()
{
	gl_Position = vec4(vs_v0.xyz, 1.0);
	vTexCoord0 = vs_v1;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
