@echo off
rem Stand-in for the BeltaLor installer (server replacement test data): it installs nothing.
echo BeltaLor installer stand-in: nothing to install.
pause
