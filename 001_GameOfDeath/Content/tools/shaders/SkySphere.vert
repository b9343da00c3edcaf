// Sky sphere: the view matrix only turns the sphere (no translation); the sky sits at the far plane.
uniform vec4 vs_uniforms_vec4[8]; // ViewMatrix, ProjectionMatrix (each transposed)
uniform vec4 posFixup;
attribute vec4 vs_v0; // Position
varying vec3 vTexCoord0;
void main()
{
	vec4 v = vec4(dot(vs_v0.xyz, vs_uniforms_vec4[0].xyz), dot(vs_v0.xyz, vs_uniforms_vec4[1].xyz), dot(vs_v0.xyz, vs_uniforms_vec4[2].xyz), 1.0);
	gl_Position = vec4(dot(v, vs_uniforms_vec4[4]), dot(v, vs_uniforms_vec4[5]), dot(v, vs_uniforms_vec4[6]), dot(v, vs_uniforms_vec4[7]));
	gl_Position.z = gl_Position.w * 0.9999;
	vTexCoord0 = vs_v0.xyz;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
