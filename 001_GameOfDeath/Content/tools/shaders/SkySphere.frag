uniform samplerCube ps_s0; // SkyboxTexture
varying vec3 vTexCoord0;
void main()
{
	gl_FragColor = textureCube(ps_s0, normalize(vTexCoord0));
}
