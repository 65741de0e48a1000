// Stubs: replacements of outside code that no registry serves (see README).
