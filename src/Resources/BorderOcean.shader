// Stand-in for the BorderOcean shader: its presence is what Resources.Load<Shader>("BorderOcean") finds; the stand-in engine draws nothing with it.
