// Stand-in for the MenuSolid shader: its presence is what Resources.Load<Shader>("MenuSolid") finds; the stand-in engine draws nothing with it.
