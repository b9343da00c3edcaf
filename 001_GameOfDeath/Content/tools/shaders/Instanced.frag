varying vec4 vFrontColor;
void main()
{
	gl_FragColor = vFrontColor;
}
