@echo off
rem Stand-in for ST's STM32 DFU driver installer: the PicoProg Lite stand-in needs no driver.
echo The STM32 DFU driver stand-in has nothing to install.
