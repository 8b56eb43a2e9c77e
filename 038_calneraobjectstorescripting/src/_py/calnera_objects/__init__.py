# The handwritten part of the calnera_objects module: the data class the program maps its style
# rules to (AssemblyDescriptorForScripting_calnera_objects.Mappings: Id, Order, TagName, Style).


class StyleRule(object):
    """
    A style rule of an object store: the style given to the objects that carry a tag; rules apply
    in their order.
    """

    def __init__(self, id: int = 0, order: int = 0, tag: str = None, style: str = None):
        self.id = id
        self.order = order
        self.tag = tag
        self.style = style

    def __repr__(self):
        return 'StyleRule(id=%r, order=%r, tag=%r, style=%r)' % (self.id, self.order, self.tag, self.style)
