#!/bin/sh
# Stand-in for the game: it only says that it started.
echo "Branotia : le jeu a démarré depuis $(pwd)"
