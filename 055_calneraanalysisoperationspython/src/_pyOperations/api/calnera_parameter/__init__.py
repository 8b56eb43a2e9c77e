# The parameters of a Python operation script: each add_calnera_parameters on the script's main
# declares one, which the operation's settings panel shows; the operation passes their values to
# main as keyword arguments.


def add_calnera_parameters(name, type, default_value=None, min=None, max=None, description=None):
    return lambda function: function
