#!/bin/sh
# Stand-in for the game: it only says that it started.
echo "Le jeu a démarré depuis $(pwd)"
