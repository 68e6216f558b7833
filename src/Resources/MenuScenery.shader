// Stand-in for the MenuScenery shader: its presence is what Resources.Load<Shader>("MenuScenery") finds; the stand-in engine draws nothing with it.
