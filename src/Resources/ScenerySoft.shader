// Stand-in for the ScenerySoft shader: its presence is what Resources.Load<Shader>("ScenerySoft") finds; the stand-in engine draws nothing with it.
