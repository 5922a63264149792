/*
 * Bouchon de la bibliotheque native any2csv.dll (outil externe introuvable ici).
 * Decoupe chaque ligne de Input selon FormatDesc (un champ par ligne : NOM POSITION LONGUEUR,
 * position comptee a partir de 1) et ecrit OutputPath/Output : une ligne d'entete des noms,
 * puis les champs sans espaces de fin, separes par ';'. Renvoie 0, ou 1 en cas d'erreur.
 */
#include <stdio.h>
#include <string.h>

#define MAXCHAMPS 256

int any2csv(const char *Input, const char *Output, const char *OutputPath, const char *FormatDesc)
{
    char nom[MAXCHAMPS][64], ligne[4096], chemin[4096];
    int pos[MAXCHAMPS], lg[MAXCHAMPS], nb = 0, i, l, deb, fin;
    FILE *fdesc, *fent, *fsor;

    if ((fdesc = fopen(FormatDesc, "r")) == NULL)
        return 1;
    while (nb < MAXCHAMPS && fscanf(fdesc, "%63s %d %d", nom[nb], &pos[nb], &lg[nb]) == 3)
        nb++;
    fclose(fdesc);
    snprintf(chemin, sizeof chemin, "%s/%s", OutputPath, Output);
    if (nb == 0 || (fent = fopen(Input, "r")) == NULL)
        return 1;
    if ((fsor = fopen(chemin, "w")) == NULL)
    {
        fclose(fent);
        return 1;
    }

    for (i = 0; i < nb; i++)
        fprintf(fsor, "%s%s", i ? ";" : "", nom[i]);
    fputc('\n', fsor);
    while (fgets(ligne, sizeof ligne, fent) != NULL)
    {
        ligne[strcspn(ligne, "\r\n")] = '\0';
        l = strlen(ligne);
        for (i = 0; i < nb; i++)
        {
            deb = pos[i] - 1 < l ? pos[i] - 1 : l;
            fin = deb + lg[i] < l ? deb + lg[i] : l;
            while (fin > deb && ligne[fin - 1] == ' ')
                fin--;
            fprintf(fsor, "%s%.*s", i ? ";" : "", fin - deb, ligne + deb);
        }
        fputc('\n', fsor);
    }
    fclose(fent);
    fclose(fsor);
    return 0;
}
