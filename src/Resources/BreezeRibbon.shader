// Stand-in for the BreezeRibbon shader: its presence is what Resources.Load<Shader>("BreezeRibbon") finds; the stand-in engine draws nothing with it.
