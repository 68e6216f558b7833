// Stand-in for the LandscapeSurface shader: its presence is what Resources.Load<Shader>("LandscapeSurface") finds; the stand-in engine draws nothing with it.
