// The engine layer is in scope in every script, as the scripts that name its types without a using line expect.
global using FrimaEngine;
