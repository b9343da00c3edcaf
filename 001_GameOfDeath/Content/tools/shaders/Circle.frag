// Ring from radius 1 - Thickness to 1 (in parts of the radius; 2 fills the disc), straight alpha.
uniform vec4 ps_uniforms_vec4[2]; // Thickness, BaseColor
varying vec4 vTexCoord0;
void main()
{
	float r = length(vTexCoord0.xy * 2.0 - 1.0);
	float edge = max(fwidth(r), 0.001);
	float ring = (1.0 - smoothstep(1.0 - edge, 1.0, r)) * smoothstep(1.0 - ps_uniforms_vec4[0].x - edge, 1.0 - ps_uniforms_vec4[0].x, r);
	gl_FragColor = vec4(ps_uniforms_vec4[1].rgb, ps_uniforms_vec4[1].a * ring);
}
